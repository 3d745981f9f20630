/*
 * Observable notification record with a title, message, severity and ID; each setter raises
 * PropertyChanged only when the value changes, so repeated assignments do not refresh bindings.
 */
using System.Waf.Foundation;

namespace Common.Notifications
{
  public class Notification : Model
  {
    string _title;
    string _message;
    int _id;
    NotificationSeverity _severity;
    /// <summary>
    /// Severity defaults to NotificationSeverity.Notification, and ID stays at 0 until
    /// NotificationsViewModel.AddNotification assigns one.
    /// </summary>
    public static Notification CreateNotification(string title, string message, NotificationSeverity severity = NotificationSeverity.Notification)
    {
      return new Notification() { Title = title, Message = message, Severity = severity };
    }

    public string Title
    {
      get { return _title; }
      set
      {
        if (_title != value)
        {
          _title = value;
          RaisePropertyChanged("Title");
        }
      }
    }

    public string Message
    {
      get { return _message; }
      set
      {
        if (_message != value)
        {
          _message = value;
          RaisePropertyChanged("Message");
        }
      }
    }

    public int ID
    {
      get { return _id; }
      set
      {
        if (_id != value)
        {
          _id = value;
          RaisePropertyChanged("ID");
        }
      }
    }

    public NotificationSeverity Severity
    {
      get { return _severity; }
      set
      {
        if (_severity != value)
        {
          _severity = value;
          RaisePropertyChanged("Severity");
        }
      }
    }

    public Notification()
    {

    }
  }
}
