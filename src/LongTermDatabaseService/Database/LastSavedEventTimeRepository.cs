/*
 * Keeps records of the last saved event time in the application database, keyed by system, server
 * and event type. Add and Update save at once, while the queries filter on the ID columns and
 * return either a list or a single record.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace LongTermDatabaseService.Database
{
    internal class LastSavedEventTimeRepository : ILastSavedEventTimeRepository
    {
        private readonly ApplicationDbContext _appContext;

        public LastSavedEventTimeRepository( ApplicationDbContext appContext ) {
            _appContext = appContext;
        }

        public async Task UpdateAsync( LastSavedEventTimeModel lastSavedEventsTime ) {
            // Update marks the whole entity as modified, so all its columns are written, not just
            // the changed ones.
            _appContext.LastSavedEventsTime.Update( lastSavedEventsTime );

            await _appContext.SaveChangesAsync();
        }

        public async Task AddAsync( LastSavedEventTimeModel lastSavedEventsTime ) {
            await _appContext.LastSavedEventsTime.AddAsync( lastSavedEventsTime );
            await _appContext.SaveChangesAsync();
        }

        public async Task<IEnumerable<LastSavedEventTimeModel>> GetAsync( Guid systemId,
                                                                          Guid serverId ) {
            // Returns every record for the system and server pair, one per event type when the
            // triple is unique. The list is empty when none exist.
            return await _appContext.LastSavedEventsTime
                .Where( lastSavedEventTime => lastSavedEventTime.SystemId.Equals( systemId ) &&
                                              lastSavedEventTime.ServerId.Equals( serverId ) )
                .ToListAsync();
        }

        public async Task<LastSavedEventTimeModel?> GetOrDefaultAsync( Guid systemId,
                                                                       Guid serverId,
                                                                       Guid eventTypeId ) {
            // Returns null when no record matches the triple. If several match, the one returned
            // is not fixed, since the query has no ordering.
            return await _appContext.LastSavedEventsTime
                .FirstOrDefaultAsync(
                                     lastSavedEventTime => lastSavedEventTime.SystemId.Equals( systemId ) &&
                                                           lastSavedEventTime.ServerId.Equals( serverId ) &&
                                                           lastSavedEventTime.EventTypeId.Equals( eventTypeId ) );
        }
    }
}
