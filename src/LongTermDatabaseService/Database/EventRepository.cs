/*
 * Stores and reads events across several per-system databases, each reached through a context for
 * a drive role. Writes go to the main and duplicate drives, and fall back to the reserve drive
 * only when neither accepts the batch. Reads query every context the provider returns, merge the
 * results while dropping duplicates by their JSON text, then order and trim them. Deletion removes
 * older events of one type from each context in turn.
 */
using LongTermDatabaseService.Exceptions;
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Filter carried from the search endpoint to EventQueryConstructor. Limit is applied once per
    /// database and again after the merge.
    /// </summary>
    [System.Serializable]
    public class EventSearchParams
    {
        public DateTime StartTime { get; init; }
        public DateTime FinishTime { get; init; }
        public int Limit { get; init; }
        public bool OnlyWithFrame { get; init; }
        public Dtos.SortOrder SortOrder { get; init; }
        public List<Guid> SelectedInitiators { get; init; }
        public List<Guid> SelectedEventTypeIds { get; init; }
        public List<int> SelectedInitiatorTypes { get; init; }
        public List<Guid> SelectedChannels { get; init; }
        public List<EventCategory> SelectedCategories { get; init; }
        public EventQueryOptions QueryOptions { get; init; }
    }

    internal class EventRepository : IEventRepository
    {
        private readonly IEventDbContextProvider _eventDbContextProvider;
        private readonly ILogger<EventRepository> _logger;
        private readonly EventQueryConstructor
            _queryConstructor = new EventQueryConstructor();

        public EventRepository( IEventDbContextProvider eventDbContextProvider,
                                ILogger<EventRepository> logger )
        {
            _eventDbContextProvider = eventDbContextProvider;
            _logger = logger;
        }

        public async Task AddRangeAsync( Guid systemId,
                                         IEnumerable<EventModel> events )
        {
            // GetContextOrDefault can return null for a missing drive. The using declaration skips
            // disposal of a null context, and nulls are filtered out below.
            await using var mainDbContext = _eventDbContextProvider
                .GetContextOrDefault( systemId, DriveRole.Main );
            await using var duplicateDbContext = _eventDbContextProvider
                .GetContextOrDefault( systemId, DriveRole.Duplicate );

            var availableDbContexts = new [] { mainDbContext, duplicateDbContext }
                .Where( context => context != null );
            await using var reserveDbContext = _eventDbContextProvider
                .GetContextOrDefault( systemId, DriveRole.Reserved );

            // The flag becomes true if either the main or the duplicate drive saves. Example: if
            // main throws and duplicate saves, the error is only logged and the reserve drive is
            // not touched.
            bool isEventsSaved = false;
            foreach ( var context in availableDbContexts ) {
                try {
                    await context.Events.AddRangeAsync( events );
                    await context.SaveChangesAsync();
                    isEventsSaved = true;
                }
                catch ( Exception ex ) {
                    _logger.LogError( ex, "Failed to write events (D5253F04-BF5C-4958-9BB4-35E6A26979D7)" );
                }
            }

            // This branch runs when both drives failed or neither exists. With no reserve drive,
            // the call fails with EventSavingException. Any exception from the reserve save itself
            // propagates to the caller.
            if ( !isEventsSaved ) {
                if ( reserveDbContext == null )
                    throw new EventSavingException( "Failed to save events" );

                _logger.LogWarning( "Writing events to the reserve drive (7DC2D52A-968C-4A3B-AB24-A81A5A3E51E9)" );
                await reserveDbContext.Events.AddRangeAsync( events );
                await reserveDbContext.SaveChangesAsync();
            }
        }

        public async Task<List<EventModel>> GetAsync( Guid systemId,
                                                      EventSearchParams searchParams ) {
            var events = new List<EventModel>();
            var contexts = _eventDbContextProvider.GetContexts( systemId );
            foreach ( var dbContext in contexts ) {
                // Each context is disposed right after its query, so contexts are never held open
                // across drives.
                await using ( dbContext ) {
                    var queriedEvents = await GetAsync( searchParams, dbContext );
                    events = MergeEvents( events, queriedEvents );
                }
            }
            IEnumerable<EventModel> queryResult = events.AsEnumerable();
            // Any SortOrder other than Ascending or Descending keeps the merge order, which is
            // per-context order with first-seen duplicates kept.
            if ( searchParams.SortOrder == Dtos.SortOrder.Ascending ) {
                queryResult = queryResult.OrderBy( ev => ev.Timestamp );
            } else if ( searchParams.SortOrder == Dtos.SortOrder.Descending ) {
                queryResult = queryResult.OrderByDescending( ev => ev.Timestamp );
            }
            // Example: with two drives and Limit 10, each returns at most 10 events, and the merge
            // yields up to 20 distinct events; 10 of those are kept after sorting. A Limit of zero
            // or less yields an empty list.
            events = queryResult.Take( searchParams.Limit )
                                .ToList();

            return events;
        }

        public async Task<List<EventModel>> GetAsync( Guid systemId ) {
            var events = new List<EventModel>();
            var contexts = _eventDbContextProvider.GetContexts( systemId );
            foreach ( var dbContext in contexts ) {
                await using ( dbContext ) {
                    var queriedEvents = await GetAsync( dbContext );
                    events = MergeEvents( events, queriedEvents );
                }
            }
            // Every event from every context is returned, sorted oldest first, with no limit.
            events = events.OrderBy( ev => ev.Timestamp )
                           .ToList();

            return events;
        }

        /// <summary>
        /// Removes, in each database, events of the given type whose timestamp is strictly earlier
        /// than deleteToTime. Each context saves on its own, so a failure on a later drive leaves
        /// earlier drives already cleaned.
        /// </summary>
        public async Task DeleteAsync( Guid systemId,
                                       Guid eventId,
                                       DateTime deleteToTime ) {
            var contexts = _eventDbContextProvider.GetContexts( systemId );

            foreach ( var dbContext in contexts ) {
                await using ( dbContext ) {
                    List<EventModel> events = await dbContext.Events
                        .Where( ev => ev.Timestamp < deleteToTime &&
                                      ev.EventId == eventId )
                        .ToListAsync();

                    dbContext.Events.RemoveRange( events );

                    await dbContext.SaveChangesAsync();
                }
            }
        }

        private async Task<List<EventModel>> GetAsync( EventSearchParams searchParams, EventDbContext dbContext ) {
            var query = _queryConstructor.ConstructQuery( searchParams, dbContext );

            // Limit is applied in the database query, before the results from several drives are
            // merged.
            return await query
                .Take( searchParams.Limit )
                .ToListAsync();
        }

        private async Task<List<EventModel>> GetAsync( EventDbContext dbContext ) {
            return await dbContext.Events
                .ToListAsync();
        }

        /// <summary>
        /// Events are treated as equal when their JSON root text matches, so copies stored on the
        /// main and duplicate drives collapse into one. DistinctBy keeps the first occurrence, so
        /// events1 wins.
        /// </summary>
        private List<EventModel> MergeEvents( IEnumerable<EventModel> events1,
                                              IEnumerable<EventModel> events2 ) {
            List<EventModel> concatenatedEvents = events1
                .Concat( events2 )
                .DistinctBy( ev => ev.JsonEvent.RootElement.ToString() )
                .ToList();

            return concatenatedEvents;
        }
    }
}
