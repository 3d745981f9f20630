/*
 * MEF-exported WPF implementation of the WAF file dialog service. The open and save methods return
 * null for a missing or empty type list and default the owner to the main window. Both share
 * ShowFileDialog, which maps the FileType list to the dialog's filter and back to the chosen type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;

using System.Waf.Applications;
using System.Waf.Applications.Services;

using Microsoft.Win32;

namespace Common.Services
{

  [Export("IFileDialogService", typeof(IFileDialogService))]
  public class FileDialogService : IFileDialogService
  {

    public bool IsDialogActive { get; private set; }

    public FileDialogResult ShowOpenFileDialog(object owner, IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName)
    {
      if (fileTypes == null || !fileTypes.Any())
        return null;

      var dialog = new OpenFileDialog();

      if (owner == null && Application.Current != null)
        owner = Application.Current.MainWindow;

      return ShowFileDialog(owner, dialog, fileTypes, defaultFileType, defaultFileName);
    }

    public FileDialogResult ShowSaveFileDialog(object owner, IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName)
    {
      if (fileTypes == null || !fileTypes.Any())
        return null;

      var dialog = new SaveFileDialog();

      if (owner == null && Application.Current != null)
        owner = Application.Current.MainWindow;

      return ShowFileDialog(owner, dialog, fileTypes, defaultFileType, defaultFileName);
    }

    private FileDialogResult ShowFileDialog(object owner, FileDialog dialog, IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName)
    {
      // FilterIndex is 1-based, so a default type at list position 0 becomes index 1; a default
      // that is not in the list leaves the dialog's own index.
      int index = fileTypes.ToList().IndexOf(defaultFileType);
      if (index >= 0)
        dialog.FilterIndex = index + 1;
      if (!string.IsNullOrEmpty(defaultFileName))
      {
        // A default such as "presets\a.txt" prefills "a.txt" and starts browsing in "presets".
        dialog.FileName = Path.GetFileName(defaultFileName);
        string currentDirectory = Path.GetDirectoryName(defaultFileName);
        if (!string.IsNullOrEmpty(currentDirectory))
          dialog.InitialDirectory = currentDirectory;
      }
      dialog.Filter = CreateFilter(fileTypes);

      // IsDialogActive is true only while the modal dialog is shown.
      IsDialogActive = true;

      if (owner == null && Application.Current != null)
        owner = Application.Current.MainWindow;

      if (dialog.ShowDialog(owner as System.Windows.Window) == true)
      {
        // Maps the chosen 1-based filter back to its FileType; an index outside the list yields a
        // null type.
        index = dialog.FilterIndex - 1;
        if (index >= 0 && index < fileTypes.Count())
          defaultFileType = fileTypes.ElementAt(index);
        else
          defaultFileType = null;

        IsDialogActive = false;

        return new FileDialogResult(dialog.FileName, defaultFileType);
      }
      IsDialogActive = false;

      // Cancel gives an empty result with no file name.
      return new FileDialogResult();
    }

    /// <summary>
    /// Each type adds "Description|*Extension", joined by bars; e.g. ("Text", ".txt") and ("All",
    /// ".*") give "Text|*.txt|All|*.*".
    /// </summary>
    private static string CreateFilter(IEnumerable<FileType> fileTypes)
    {
      string filter = "";
      foreach (FileType fileType in fileTypes)
      {
        if (!string.IsNullOrEmpty(filter))
          filter += "|";
        filter += fileType.Description + "|*" + fileType.FileExtension;
      }
      return filter;
    }

  }
}
