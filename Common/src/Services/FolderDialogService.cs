using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace Common.Services
{
  /// <summary>
  /// Wrapper class for displaying a windows forms folder dialog.
  /// </summary>
  [Export("IFolderDialogService", typeof(IFolderDialogService))]
  public class FolderDialogService : IFolderDialogService
  {
    private string _description;
    private string _selectedPath;

    /// <summary>
    /// Initializes a new instance of the <see cref="FolderDialogService"/> class.
    /// </summary>
    [ImportingConstructor]
    public FolderDialogService()
    {
      // Browsing starts at My Computer, and the New Folder button is hidden unless it is changed.
      this.RootFolder = Environment.SpecialFolder.MyComputer;
      this.ShowNewFolderButton = false;
    }

    /// <summary>
    /// Gets or sets the description to show on the dialog.
    /// </summary>
    /// <value>The description text.</value>
    public string Description
    {
      get
      {
        // Null reads as an empty string, so the dialog never receives null.
        return this._description ?? string.Empty;
      }
      set
      {
        this._description = value;
      }
    }

    /// <summary>
    /// Gets or sets the root folder where the browsing starts.
    /// </summary>
    /// <value>The folder.</value>
    public Environment.SpecialFolder RootFolder { get; set; }

    /// <summary>
    /// Gets or sets the path selected by the user.
    /// </summary>
    /// <value>The path.</value>
    public string SelectedPath
    {
      get
      {
        return this._selectedPath ?? string.Empty;
      }
      set
      {
        this._selectedPath = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the "New Folder" button appears in the folder browsing dialog.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [show new folder button]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowNewFolderButton { get; set; }

    /// <summary>
    /// Runs a common dialog box with a default owner.
    /// </summary>
    /// <returns><c>true</c> if the user clicks OK; otherwise <c>false</c>.</returns>
    public bool ShowDialog()
    {
      // Each call builds a fresh dialog from the current properties and disposes it afterwards.
      using (FolderBrowserDialog dialog = CreateDialog())
      {
        bool result;

        // The FolderBrowserDialog has a weird style.
        // Normally it shouldn't be a big problem to show a FolderBrowserDialog with no owner,
        // because the Perfect Library WPF does not have a IsDialogActive functionality which should prohibit it.
        if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
          result = dialog.ShowDialog(System.Windows.Application.Current.MainWindow.AsWin32Window()) == DialogResult.OK;
        else
          result = dialog.ShowDialog() == DialogResult.OK;

        if (result)
        {
          // SelectedPath changes only on OK. After a cancel the old value stays and seeds the next
          // dialog.
          SelectedPath = dialog.SelectedPath;
        }

        return result;
      }
    }

    private FolderBrowserDialog CreateDialog()
    {
      return new FolderBrowserDialog
      {
        Description = Description,
        RootFolder = RootFolder,
        SelectedPath = SelectedPath,
        ShowNewFolderButton = ShowNewFolderButton,
      };
    }
  }

  /// <summary>
  /// Lets a WPF window serve as a Windows Forms dialog owner.
  /// </summary>
  static class WindowExtensions
  {
    internal static IWin32Window AsWin32Window(this Window window)
    {
      return new Wpf32Window(window);
    }
  }

  internal class Wpf32Window : IWin32Window
  {
    public Wpf32Window(Window window)
    {
      // The handle is read once, here. WindowInteropHelper gives IntPtr.Zero for a window whose
      // handle has not been created yet.
      this.Handle = new WindowInteropHelper(window).Handle;
    }

    public IntPtr Handle { get; private set; }
  }
}
