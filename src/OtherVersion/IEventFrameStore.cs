/*
 * Saves the frames that arrive with a system's events, and reads one frame back by event, channel
 * and time together with a success flag.
 */
using LongTermDatabaseService.EventFrame;

namespace OtherVersion
{
    public interface IEventFrameStore
    {
        Task SaveEventFrames(Guid systemId, IEnumerable<EventWithFrame> eventWithFrames);
        Task<(bool isOk, byte[] data)> GetFrameData(Guid systemId, Guid eventId, Guid channelId, DateTime eventTime);
    }
}
