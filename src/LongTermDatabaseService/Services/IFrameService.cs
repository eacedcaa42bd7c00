using LongTermDatabaseService.EventFrame;

namespace LongTermDatabaseService.Services;

public interface IFrameService
{
    /// <summary>
    /// The frame of the event of this type, channel and time; false when there is none.
    /// </summary>
    Task<(bool isSuccess, byte[] frame)> TryGetFrameAsync(Guid systemId, Guid eventId, Guid channelId, DateTime eventDateTime);

    /// <summary>
    /// Writes the frames to the system's drives.
    /// </summary>
    Task SaveFramesAsync(Guid systemId, IEnumerable<EventWithFrame> eventsWithFrames);
}
