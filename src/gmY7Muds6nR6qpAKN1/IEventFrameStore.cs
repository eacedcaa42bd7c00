using LongTermDatabaseService.EventFrame;

namespace gmY7Muds6nR6qpAKN1
{
    public interface IEventFrameStore
    {
        Task SaveEventFrames(Guid systemId, IEnumerable<EventWithFrame> eventWithFrames);
        Task<(bool isOk, byte[] data)> GetFrameData(Guid systemId, Guid cameraId, Guid serverId, DateTime startTimeKey);
    }
}
