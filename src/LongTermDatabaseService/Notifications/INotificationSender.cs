namespace LongTermDatabaseService.Notifications;

public interface INotificationSender
{
    /// <summary>
    /// Sends the notification with the system's stored notification settings.
    /// </summary>
    Task SendNotificationAsync(Guid systemId, INotification notification);
}
