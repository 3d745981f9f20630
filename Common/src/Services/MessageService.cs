using System.ComponentModel.Composition;
using System.Globalization;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;

namespace Common.Services
{
  /// <summary>
  /// Exported under "IMessageService". Every box uses ApplicationInfo.ProductName as its caption.
  /// </summary>
  [Export("IMessageService", typeof(IMessageService))]
  public class MessageService : IMessageService
  {
    /// <summary>
    /// Gets or sets a value indicating whether a dialog box is open or visible.
    /// </summary>
    public bool IsDialogActive { get; private set; }

    /// <summary>
    /// The default result for the OK-only boxes.
    /// </summary>
    private static MessageBoxResult MessageBoxResult { get { return MessageBoxResult.None; } }
    /// <summary>
    /// Evaluated on each call, so right-to-left UI cultures get RtlReading.
    /// </summary>
    private static MessageBoxOptions MessageBoxOptions { get { return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? MessageBoxOptions.RtlReading : MessageBoxOptions.None; } }

    /// <summary>
    /// Shows an information message box with an Ok button.
    /// </summary>
    /// <param name="owner">The owner window that displays the message box. Use <c>null</c> to center the message box on the screen.</param>
    /// <param name="message">The message to display.</param>
    public void ShowMessage(object owner, string message)
    {
      // A null or non-Window owner becomes the main window whenever an application exists; the box
      // is centred without an owner only when none is found.
      Window mbOwner = owner as Window;
      if (mbOwner == null && Application.Current != null)
        mbOwner = Application.Current.MainWindow;

      ShowMessageBox(mbOwner, message, ApplicationInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult, MessageBoxOptions);
    }

    /// <summary>
    /// Shows a warning message box with an Ok button.
    /// </summary>
    /// <param name="owner">The owner window that displays the message box. Use <c>null</c> to center the message box on the screen.</param>
    /// <param name="message">The message to display.</param>
    public void ShowWarning(object owner, string message)
    {
      Window mbOwner = owner as Window;
      if (mbOwner == null && Application.Current != null)
        mbOwner = Application.Current.MainWindow;

      ShowMessageBox(mbOwner, message, ApplicationInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult, MessageBoxOptions);
    }

    /// <summary>
    /// Shows an error message box with an Ok button.
    /// </summary>
    /// <param name="owner">The owner window that displays the message box. Use <c>null</c> to center the message box on the screen.</param>
    /// <param name="message">The message to display.</param>
    public void ShowError(object owner, string message)
    {
      Window mbOwner = owner as Window;
      if (mbOwner == null && Application.Current != null)
        mbOwner = Application.Current.MainWindow;

      ShowMessageBox(mbOwner, message, ApplicationInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult, MessageBoxOptions);
    }

    /// <summary>
    /// Shows a question message box with Yes, No and Cancel buttons which returns true for Yes, false for No and null for Cancel.
    /// </summary>
    /// <param name="owner">The owner window that displays the message box. Use <c>null</c> to center the message box on the screen.</param>
    /// <param name="message">The message to display.</param>
    /// <returns><c>true</c> if the user clicks Yes; <c>false</c> if the user clicks No; <c>null</c> if the user clicks Cancel.</returns>
    public bool? ShowQuestion(object owner, string message)
    {
      Window mbOwner = owner as Window;
      if (mbOwner == null && Application.Current != null)
        mbOwner = Application.Current.MainWindow;

      // Cancel is the default result, and anything other than Yes or No maps to null.
      MessageBoxResult result = ShowMessageBox(mbOwner, message, ApplicationInfo.ProductName, MessageBoxButton.YesNoCancel,
        MessageBoxImage.Question, MessageBoxResult.Cancel, MessageBoxOptions);
      if (result == MessageBoxResult.Yes)
        return true;
      if (result == MessageBoxResult.No)
        return false;
      return null;
    }

    /// <summary>
    /// Shows a question message box with Yes and No buttons which returns true for Yes and false for No.
    /// </summary>
    /// <param name="owner">The owner window that displays the message box. Use <c>null</c> to center the message box on the screen.</param>
    /// <param name="message">The message to display.</param>
    /// <returns><c>true</c> if the user clicks Yes; <c>false</c> if the user clicks No.</returns>
    public bool ShowYesNoQuestion(object owner, string message)
    {
      Window mbOwner = owner as Window;
      if (mbOwner == null && Application.Current != null)
        mbOwner = Application.Current.MainWindow;

      // No is the default, so any result other than Yes gives false.
      MessageBoxResult result = ShowMessageBox(mbOwner, message, ApplicationInfo.ProductName, MessageBoxButton.YesNo,
        MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions);
      return result == MessageBoxResult.Yes;
    }

    private MessageBoxResult ShowMessageBox(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult,
      MessageBoxOptions options)
    {
      // Set only for the duration of the blocking Show call.
      IsDialogActive = true;
      MessageBoxResult result;
      // Without an owner, the box is shown without an owner window.
      if (owner != null)
        result = MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult, options);
      else
        result = MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options);
      IsDialogActive = false;
      return result;
    }

  }
}
