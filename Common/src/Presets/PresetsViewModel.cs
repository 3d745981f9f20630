/*
 * Maintains a selectable preset list: a fixed first "no item" entry, user presets loaded from or
 * copied into a folder, and a trailing entry whose selection starts adding a preset. Picking the
 * add entry either opens a file dialog and copies the file into PresetsFolder, or enters
 * name-entry mode until AddPresetCommand or CancelAddPresetCommand. Owners hear of selections and
 * additions through the PresetEvent delegates. Selection corrections are queued on the current
 * dispatcher rather than made inside the change handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Waf.Foundation;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Input;
using System.Collections.Generic;

namespace Common.Presets
{
  public class PresetsViewModel : Model
  {
    /// <summary>
    /// Only OnPresetSelected's return value is used, as the verdict on whether a selection may
    /// stay.
    /// </summary>
    public delegate bool PresetEvent(IPreset preset);

    public PresetEvent OnPresetSelected;
    public PresetEvent OnPresetAddStarted;
    public PresetEvent OnPresetAdded;

    

    private ObservableCollection<IPreset> _presetsCollection;
    public ICollectionView Presets { get; private set; }

    private string _noItemString;
    public string NoItemString
    {
      get { return _noItemString; }
      set
      {
        _noItemString = value;
        if (_presetsCollection.Count > 0)
          _presetsCollection[0].Name = value;
      }
    }

    private string _addItemString;
    public string AddItemString
    {
      get { return _addItemString; }
      set
      {
        _addItemString = value;
        // The index equals the number of editable presets plus one, the first slot after them;
        // with only the two initial entries that is the add entry.
        if (_presetsCollection.Count > 1)
          _presetsCollection[_presetsCollection.Count - _presetsCollection.Where(p => !p.IsEditable).Count() + 1].Name = value;
      }
    }

    private bool _isWaitingForPresetName;
    public bool IsWaitingForPresetName
    {
      get { return _isWaitingForPresetName; }
      set
      {
        if (_isWaitingForPresetName != value)
        {
          _isWaitingForPresetName = value;
          RaisePropertyChanged("IsWaitingForPresetName");
        }
      }
    }

    public string PresetsFolder { get; set; }
    public string FileDescription { get; set; }
    public string[] PossibleExtensions { get; set; }
    public bool IsSimpleFilePreset { get; set; }

    public PresetsViewModel()
    {
      // The two placeholders are the no-item entry and the add entry; editable presets are later
      // inserted between them.
      _presetsCollection = new ObservableCollection<IPreset>()
                           {
                             new SimplePreset(){IsEditable = false},
                             new SimplePreset(){IsEditable = false}
                           };
      Presets = CollectionViewSource.GetDefaultView(_presetsCollection);

      DeletePresetCommand = new DelegateCommand(DeletePreset);
      AddPresetCommand = new DelegateCommand(AddPreset);
      CancelAddPresetCommand = new DelegateCommand(p => IsWaitingForPresetName = false);

      Presets.CurrentChanged += (s, e) =>
                                {
                                  IPreset selectedPreset = Presets.CurrentItem as IPreset;
                                  if (selectedPreset == null)
                                    return;

                                  // The add entry is recognised by its name matching AddItemString
                                  // while being non-editable, so an editable preset with the same
                                  // name does not trigger adding.
                                  if (selectedPreset.Name == _addItemString && !selectedPreset.IsEditable)
                                  {
                                    if (IsSimpleFilePreset)
                                      GetPresetFromNewFile();
                                    else

                                      StartAddPreset();
                                  }

                                  // With no OnPresetSelected handler the selection counts as
                                  // invalid, so outside file mode it is sent back to entry 0.
                                  bool isValid = false;
                                  if (OnPresetSelected != null)
                                    isValid = OnPresetSelected(selectedPreset);

                                  if (IsSimpleFilePreset)
                                    return;

                                  if (!isValid)
                                  {
                                    // BeginInvoke defers the move until this CurrentChanged
                                    // notification has finished, instead of changing the current
                                    // item inside its own handler.
                                    Dispatcher.CurrentDispatcher.BeginInvoke(((Action)(() => Presets.MoveCurrentToFirst())));
                                  }
                                };

      // Records the item being left, so a cancelled file dialog can restore it.
      Presets.CurrentChanging += (s, e) =>
                                  {
                                    IPreset selectedPreset = Presets.CurrentItem as IPreset;
                                    _lastSelectedPreset = selectedPreset;
                                  };
                                }

      [Import("IFileDialogService", typeof(IFileDialogService))]
      public IFileDialogService FileDialogService { get;  set; }

      private IPreset _lastSelectedPreset;
      private void GetPresetFromNewFile()
      {
        if (FileDialogService == null)
          return;

        // PossibleExtensions are joined with semicolons into one file type's extension, e.g.
        // {".xml", ".txt"} becomes ".xml;.txt"; with none set, "*.*" is used.
        string filters = "*.*";
        if (PossibleExtensions != null)
          filters = string.Join(";", PossibleExtensions);

        var fileTypes = new FileType(FileDescription,filters);
        
        FileDialogResult result = FileDialogService.ShowOpenFileDialog(fileTypes);
        // A cancelled or empty dialog result returns selection to the item that was current before
        // the add entry was picked.
        if ((result == null) || !result.IsValid || (result.FileName == null))
        {
          Dispatcher.CurrentDispatcher.BeginInvoke(
            new Action(() => Presets.MoveCurrentTo(_lastSelectedPreset)));
          return;
        }

        SimplePreset newPreset = null;
        try
        {
          Directory.CreateDirectory(PresetsFolder);

          newPreset = new SimplePreset()
          {
            Name = Path.GetFileName(result.FileName),
            IsEditable = true,
            FilePath = Path.Combine(PresetsFolder, Path.GetFileName(result.FileName))
          };

          // File.Copy does not overwrite, so a same-named file already in the folder raises
          // IOException and no preset is added.
          File.Copy(result.FileName, newPreset.FilePath);
        }
        catch (IOException)
        {
          return;
        }

        _presetsCollection.Insert(GetInsertIndex(), newPreset); 
        Dispatcher.CurrentDispatcher.BeginInvoke(((Action)(() => Presets.MoveCurrentTo(newPreset))));
      }

      private void DeletePreset(object o)
      {
        IPreset preset = o as IPreset;
        if (preset == null || !preset.IsEditable)
          return;
        try
        {
          // Selection moves to entry 0 before removal when the deleted preset is current, or when
          // three entries remain, i.e. the last editable preset beside the two fixed entries.
          if (Presets.CurrentItem == preset || _presetsCollection.Count == 3
          )
            Presets.MoveCurrentToFirst();
          _presetsCollection.Remove(preset);


          // The list entry is removed before the file; any exception is swallowed, so a failed
          // file delete still leaves the preset out of the list.
          File.Delete(preset.FilePath);
        }
        catch (Exception)
        {


        }

      }

      private int GetInsertIndex()
      {
        // Count minus non-editable entries is the editable count, so the result is that count plus
        // one: [no item, add] gives 1, and after one insert it gives 2, keeping presets in
        // insertion order after entry 0.
        return _presetsCollection.Count - _presetsCollection.Where(p => !p.IsEditable).Count() + 1; 
      }

      /// <summary>
      /// Runs from AddPresetCommand with the entered name; a null name leaves Name and IsEditable
      /// at SimplePreset's defaults. Name-entry mode ends after OnPresetAdded is notified.
      /// </summary>
      private void AddPreset(object name)
      {
        SimplePreset newPreset = new SimplePreset();
        if (name != null)
        {
          newPreset.Name = name.ToString();
          newPreset.IsEditable = true;
        }


        _presetsCollection.Insert(GetInsertIndex(), newPreset);

        if (OnPresetAdded != null)
        {
          OnPresetAdded(newPreset);
        }


        Dispatcher.CurrentDispatcher.BeginInvoke(((Action)(() => Presets.MoveCurrentToFirst())));

        IsWaitingForPresetName = false;
      }

      /// <summary>
      /// Enters name-entry mode, notifies OnPresetAddStarted with a null preset, and moves
      /// selection off the add entry back to entry 0.
      /// </summary>
      private void StartAddPreset()
      {

        if (OnPresetAddStarted != null)
          OnPresetAddStarted(null);

        IsWaitingForPresetName = true;
        Dispatcher.CurrentDispatcher.BeginInvoke(((Action)(() => Presets.MoveCurrentToFirst())));
      }

      public void AddMenuItem(string name)
      {
        SimplePreset newPreset = new SimplePreset();
        if (name != null)
        {
          newPreset.Name = name;
          newPreset.IsEditable = false;
        }
        // Inserted just before the last entry, so with the initial list it lands between the
        // no-item and add entries.
        _presetsCollection.Insert(_presetsCollection.Count - 1, newPreset);

        Dispatcher.CurrentDispatcher.BeginInvoke(((Action)(() => Presets.MoveCurrentToFirst())));
      }

      public void LoadPresets()
      {
        if (this.PresetsFolder == null || this.PossibleExtensions == null)
          return;
        DirectoryInfo directory = new DirectoryInfo(this.PresetsFolder);

        if (!directory.Exists)
          return;

        // Extensions are compared lowercased, so PossibleExtensions entries must be lowercase with
        // the leading dot, e.g. ".xml" matches "Preset.XML".
        FileInfo[] presetFiles = directory.EnumerateFiles().Where(f => this.PossibleExtensions.Contains(f.Extension.ToLower())).ToArray();
        foreach (FileInfo presetFile in presetFiles)
        {
          try
          {
            SimplePreset newPreset = new SimplePreset()
            {
              Name = Path.GetFileNameWithoutExtension(presetFile.Name),
              IsEditable = true,
              FilePath = presetFile.FullName
            };
            _presetsCollection.Insert(GetInsertIndex(), newPreset);
          }
          catch (Exception)
          {

          }
        }
      }



      public ICommand DeletePresetCommand { get; private set; }

      public ICommand AddPresetCommand { get; private set; }

      public ICommand CancelAddPresetCommand { get; private set; }
    }
    }
