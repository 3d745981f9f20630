/*
 * Named ObservableCollection of Notification, adding no behaviour of its own.
 */
using System.Collections.ObjectModel;

namespace Common.Notifications
{
  public class Notifications : ObservableCollection<Notification>
  {
    public Notifications()
      : base()
    {

    }
  }
}
