namespace Common.Notifications
{
    /// <summary>
    /// Severity of a notification sent towards the UI.
    /// </summary>
    public enum NotificationSeverity
    {
        /// <summary>The notification won't stay on the application  lifetime.</summary>
        Notification,
        /// <summary>The notification will be sent to a log file and displayed in the UI</summary>
        Warning,
        /// <summary>The notification will be sent to a log file and displayed in the UI</summary>
        Error
    }

    /// <summary>
    /// Interface for all object which notify the UI.
    /// </summary>
    public interface INotifier
    {
        /// <summary>Common property for most of the Notifier. Returns the last notification.</summary>
        Notification LastNotification { get; }
    }
}
