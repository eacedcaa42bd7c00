using LongTermDatabaseService.Notifications;

namespace LongTermDatabaseService.Services;

public interface INotificationService
{
    /// <summary>
    /// Sends the notification unless one of its kind was sent for the system within the
    /// synchronization period (hours).
    /// </summary>
    Task HandleNotificationAsync(Guid systemId, INotification notification, int synchronizationPeriod);

    /// <summary>
    /// Forgets when notifications were sent for the system.
    /// </summary>
    void DeleteLastSentEventTime(Guid systemId);
}
