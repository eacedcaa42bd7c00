/*
 * Passes notifications to the sender, with at most one of each notification type per system within
 * the sync period. The last send time is kept per system and type name in a static map, so all
 * instances share it. Concurrent callers race through TryAdd or TryUpdate, and only the winner
 * sends.
 */
using LongTermDatabaseService.Notifications;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace LongTermDatabaseService.Services;

public class NotificationService : INotificationService
{
    private readonly INotificationSender _notificationSender;
    /// <summary>
    /// Keys are system id, then the full type name of the notification; entries live for the whole
    /// process unless DeleteLastSentEventTime drops a system.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, DateTime>> LastNotificationSendingTimeForSystem = new();
    private readonly TimeSpan _sendTimeDelta = TimeSpan.FromMinutes(5);

    public NotificationService(INotificationSender notificationSender)
    {
        _notificationSender = notificationSender;
    }
    
    /// <inheritdoc />
    public async Task HandleNotificationAsync(Guid systemId, INotification notification, int synchronizationPeriod)
    {
        var notificationName = notification.GetType().ToString();
        // The stored time is five minutes early, which shortens the quiet period. With a one-hour
        // period, a send at 10:00 stores 9:55, so the same notification goes out again from about
        // 10:55.
        var notificationUpdatingTime = DateTime.UtcNow - _sendTimeDelta;
        
        var isAnyNotificationSentForThisSystem = LastNotificationSendingTimeForSystem.TryGetValue(systemId, out var lastSendingTimes);
        if (isAnyNotificationSentForThisSystem)
        {
            var isNotificationWasSentEarlier = lastSendingTimes.TryGetValue(notificationName, out var lastTimeForNotificationSending);
            if (isNotificationWasSentEarlier)
            {
                // The period is given in hours; a period of 0 or less never suppresses a
                // notification.
                bool shouldIgnoreNotification = (DateTime.UtcNow - lastTimeForNotificationSending).TotalHours < synchronizationPeriod;
                if (shouldIgnoreNotification)
                {
                    return;
                }

                // TryUpdate fails if another call changed the value first; that call sends it.
                if (!lastSendingTimes.TryUpdate(notificationName, notificationUpdatingTime, lastTimeForNotificationSending))
                {
                    return;
                }
            }
            else
            {
                if (!lastSendingTimes.TryAdd(notificationName, notificationUpdatingTime))
                {
                    return;
                }
            }
        }
        else
        {
            // GetOrAdd covers a race in which another call creates this system's map first; both
            // calls then share one map.
            lastSendingTimes = LastNotificationSendingTimeForSystem.GetOrAdd(systemId, _ => new ConcurrentDictionary<string, DateTime>());
            if (!lastSendingTimes.TryAdd(notificationName, notificationUpdatingTime))
            {
                return;
            }
        }

        await _notificationSender.SendNotificationAsync(systemId, notification);
    }

    /// <inheritdoc />
    public void DeleteLastSentEventTime(Guid systemId)
    {
        // Removes every stored send time for the system, so its next notification of any type is
        // sent at once.
        var isAnyNotificationSentForThisSystem = LastNotificationSendingTimeForSystem.TryGetValue(systemId, out var _);
        if (!isAnyNotificationSentForThisSystem)
        {
            return;
        }
        
        LastNotificationSendingTimeForSystem.TryRemove(systemId, out _);
    }
}
