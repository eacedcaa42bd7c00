/*
 * Records of the last saved event time, listed by system and server, or one found by system,
 * server and event type; AddAsync creates and UpdateAsync changes one.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    internal interface ILastSavedEventTimeRepository
    {
        Task UpdateAsync(LastSavedEventTimeModel lastSavedEventsTime);
        Task AddAsync(LastSavedEventTimeModel lastSavedEventsTime);
        Task<IEnumerable<LastSavedEventTimeModel>> GetAsync(Guid systemId, Guid serverId);
        Task<LastSavedEventTimeModel> GetOrDefaultAsync(Guid systemId, Guid serverId, Guid eventTypeId);
    }
}
