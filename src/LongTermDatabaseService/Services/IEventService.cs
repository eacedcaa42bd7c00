using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services;

public interface IEventService
{
    /// <summary>
    /// Stores the batch in the system's event databases and records the last saved event time.
    /// </summary>
    Task AddEventsAsync(Guid systemId, Guid serverId, IEnumerable<EventModel> events);

    /// <summary>
    /// Events matching the search parameters.
    /// </summary>
    Task<IEnumerable<EventModel>> GetEventsAsync(Guid systemId, EventSearchParams searchParams);

    /// <summary>
    /// Every stored event of the system, oldest first.
    /// </summary>
    Task<IEnumerable<EventModel>> GetEventsAsync(Guid systemId);
}
