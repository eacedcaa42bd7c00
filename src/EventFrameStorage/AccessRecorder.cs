using System.Collections.Concurrent;

namespace EventFrameStorage;

/// <summary>
/// Forwards notifications per user, suppressing repeats of the same kind within a given number of hours
/// </summary>
/// <param name="notificationService">the service that delivers the notifications</param>
public class AccessRecorder(NotificationService notificationService) : ThrottleBase
{
    /// <summary>
    /// Dictionary which serves as the notification publishing cache
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, DateTime>>
        TrackedUsers = new();

    /// <summary>
    /// The event cache time out.
    /// </summary>
    private readonly TimeSpan _cacheTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Publishes a notification for a specific user
    /// </summary>
    /// <param name="userId">the user identifier</param>
    /// <param name="payload">the notification to publish</param>
    /// <param name="maxHours">the cache time out in hours</param>
    /// <returns></returns>
    public async Task RecordAccessAsync(Guid userId, NotificationPayload payload, int maxHours)
    {
        var eventName = payload.GetType().ToString();
        var utcNow = DateTime.UtcNow - _cacheTimeout;

        //Check-Add event to publishing cache
        if (TrackedUsers.TryGetValue(userId, out var cachedEvents))
        {
            if (cachedEvents.TryGetValue(eventName, out var eventPublishTime))
            {
                var timespan = DateTime.UtcNow - eventPublishTime;
                if (timespan.TotalHours >= maxHours)
                {
                    //Update cached event publish time; another call that updated it first publishes
                    if (!cachedEvents.TryUpdate(eventName, utcNow, eventPublishTime))
                        return;
                }
                else
                    return;
            }
            else
            {
                if (!cachedEvents.TryAdd(eventName, utcNow))
                    return;
            }
        }
        else
        {
            var newSet = TrackedUsers.GetOrAdd(userId, _ => new ConcurrentDictionary<string, DateTime>());
            if (!newSet.TryAdd(eventName, utcNow))
                return;
        }

        await notificationService.SendAsync(userId, payload);
    }

    /// <summary>
    /// Removes a user from the publishing cache
    /// </summary>
    /// <param name="userId">the user identifier</param>
    public void RemoveTracking(Guid userId)
    {
        if (!TrackedUsers.TryGetValue(userId, out _)) return;

        TrackedUsers.TryRemove(userId, out _);
    }
}
