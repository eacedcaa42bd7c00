using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services;

public interface ILastSavedEventTimeService
{
    /// <summary>
    /// Replaces the time stored for the system, server and event type, or adds it.
    /// </summary>
    Task AddOrUpdateLastSavedEventTimeAsync(LastSavedEventTimeModel lastSavedEventTime);

    /// <summary>
    /// The times of every event type of the server.
    /// </summary>
    Task<IEnumerable<LastSavedEventTimeModel>> GetLastSavedEventsTimeAsync(Guid systemId, Guid serverId);
}
