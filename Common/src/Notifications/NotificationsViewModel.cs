/*
 * View model exported under the contract name "NotificationsViewModel", which
 * SimpleViewModelLocator can resolve. It shows at most four notifications and queues the rest in a
 * hidden buffer in arrival order. Its commands forward a Notification parameter to the add and
 * remove methods and ignore anything else.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Windows.Data;
using System.Windows.Input;

namespace Common.Notifications
{
  [Export("NotificationsViewModel")]
  public class NotificationsViewModel : Model
  {
    ObservableCollection<Notification> _notifications;
    public ICollectionView Notifications { get; private set; }
    const int MAX_NOTIFICATIONS = 4;
    public ICommand AddNotificationCommand { get; private set; }
    public ICommand RemoveNotificationCommand { get; private set; }
    /// <summary>
    /// Overflow queue; its first entry is promoted when a shown notification is removed.
    /// </summary>
    ObservableCollection<Notification> buffer;
    int count;

    public NotificationsViewModel()
    {
      count = 0;
      _notifications = new ObservableCollection<Notification>();
      Notifications = CollectionViewSource.GetDefaultView(_notifications);

      buffer = new ObservableCollection<Notification>();

      AddNotificationCommand = new DelegateCommand(p => AddNotification(p as Notification));
      RemoveNotificationCommand = new DelegateCommand(p => RemoveNotification(p as Notification));
    }

    public void AddNotification(Notification notification)
    {
      if (notification == null)
        return;
      // IDs come from a counter that rises by one per accepted notification, buffered ones
      // included; for example, with four shown, the fifth add gets ID 4 and goes to the buffer.
      notification.ID = count++;
      if ((_notifications.Count + 1) > MAX_NOTIFICATIONS)
      {
        buffer.Add(notification);
        return;
      }
      _notifications.Add(notification);
    }

    public void RemoveNotification(Notification notification)
    {
      if (notification == null)
        return;

      // A buffered notification is only dropped from the buffer; removing a shown one promotes
      // the oldest buffered notification.
      if (!_notifications.Remove(notification))
      {
        buffer.Remove(notification);
        return;
      }

      if (buffer.Count > 0)
      {
        _notifications.Add(buffer[0]);
        buffer.RemoveAt(0);
      }
    }
  }
}
