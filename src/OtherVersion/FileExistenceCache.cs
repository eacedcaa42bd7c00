/*
 * Throttles how often event payloads are passed to storage, per channel and per payload type, by
 * keeping the time each pair was last let through in a process-wide map. ForgetChannel drops a
 * channel's entries, so that channel's next payloads pass at once.
 */
using System.Collections.Concurrent;

namespace OtherVersion;

public class FileExistenceCache(IEventStorage eventStorage) :
    IEventRecorder
{
    private readonly TimeSpan _invalidationTime = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The map is static, so every instance shares the stored times even though each lifetime scope
    /// gets its own cache.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid,
        ConcurrentDictionary<string, DateTime>> _driveFileStatusCheckMap = [];

    /// <summary>
    /// Passes the payload to the storage unless a payload of the same type was passed for the channel recently
    /// </summary>
    ///
    /// <param name="channelId">Guid</param>
    /// <param name="payload">EventPayload</param>
    /// <param name="invalidationTime">The time in hours that has to pass before the payload is passed again</param>
    public async Task SaveThrottledAsync(Guid channelId, EventPayload payload, int invalidationTime)
    {
        // The runtime type name is the key, so different payload types on the same channel are
        // throttled independently.
        var actionType = payload.GetType().ToString();
        // The stored time is five minutes before now. Example: a payload passed at 12:00 with
        // invalidationTime 1 is stored as 11:55, so a call at 12:30 (0.58 h) is skipped and a call
        // at 12:56 (1.02 h) passes.
        var dropTime = DateTime.UtcNow - _invalidationTime;
        if (_driveFileStatusCheckMap.TryGetValue(channelId, out var fileCheckMap))
        {
            if (fileCheckMap.TryGetValue(actionType, out var lastCheckTime))
            {
                TimeSpan difference = DateTime.UtcNow - lastCheckTime;
                if (difference.TotalHours < invalidationTime)
                {
                    return;
                }
                // The time is replaced only if no other thread changed it since it was read;
                // either way the payload is passed on.
                fileCheckMap.TryUpdate(actionType, dropTime, lastCheckTime);
            } else
            {
                fileCheckMap.TryAdd(actionType, dropTime);
            }
        }
        else
        {
            fileCheckMap = new ConcurrentDictionary<string, DateTime>();
            fileCheckMap.TryAdd(actionType, dropTime);
            _driveFileStatusCheckMap.TryAdd(channelId, fileCheckMap);
        }
        await eventStorage.CheckIfFileOnRemoteAsync(channelId, payload);
    }

    /// <summary>
    /// Forgets the saved times for specified channel
    /// </summary>
    ///
    /// <param name="channelId">Guid</param>
    public void ForgetChannel(Guid channelId)
    {
        bool tracked = _driveFileStatusCheckMap.TryGetValue(channelId, out _);
        if (!tracked)
        {
            return;
        }
        _driveFileStatusCheckMap.TryRemove(channelId, out _);
    }
}
