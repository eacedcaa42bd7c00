/*
 * Turns EventSearchParams into an EF Core query over one EventDbContext's Events. ConstructQuery
 * applies an inclusive time window, then an AND filter for each non-empty selection list, the
 * frame flag and any JSON field comparisons, and last the timestamp ordering. AddQueryOptions and
 * ConstructQueryFromEventQueryOption build those comparisons with LinqKit: items within one
 * comparison group are ORed, and the groups are ANDed. The query runs only when the caller
 * enumerates it.
 */
using LinqKit;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Models;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

namespace LongTermDatabaseService.Database {
    internal class EventQueryConstructor {
        /// <summary>
        /// Every JSON comparison reads the field at coreevent.rawevent.&lt;ColumnName&gt; in the
        /// event's JsonEvent document.
        /// </summary>
        private const string CoreEventElementPropertyName = "coreevent";
        private const string RawEventElementPropertyName = "rawevent";

        public IQueryable<EventModel> ConstructQuery(EventSearchParams searchParams, EventDbContext dbContext) {
            // Both ends of the time window are inclusive.
            IQueryable<EventModel> query = dbContext.Events
                    .Where(ev =>
                         searchParams.StartTime <= ev.Timestamp &&
                         ev.Timestamp <= searchParams.FinishTime);

            // A null or empty list means no filtering on that field, not "match nothing".
            if (searchParams.SelectedEventTypeIds != null && searchParams.SelectedEventTypeIds.Any()) {
                query = query.Where(ev => searchParams.SelectedEventTypeIds.Contains(ev.EventId));
            }
            if (searchParams.SelectedChannels != null && searchParams.SelectedChannels.Any()) {
                query = query.Where(ev => searchParams.SelectedChannels.Contains(ev.ChannelId));
            }
            if (searchParams.SelectedInitiators != null && searchParams.SelectedInitiators.Any()) {
                query = query.Where(ev => searchParams.SelectedInitiators.Contains(ev.InitiatorId));
            }
            if (searchParams.SelectedInitiatorTypes != null && searchParams.SelectedInitiatorTypes.Any()) {
                query = query.Where(ev => searchParams.SelectedInitiatorTypes.Contains(ev.InitiatorType));
            }
            if (searchParams.SelectedCategories != null && searchParams.SelectedCategories.Any()) {
                query = query.Where(ev => searchParams.SelectedCategories.Contains(ev.EventCategory));
            }
            if (searchParams.OnlyWithFrame) {
                query = query.Where(ev => ev.HasFrame == true);
            }

            // Comparisons are added only when QueryOptions holds at least one group.
            if (searchParams.QueryOptions != null &&
                    searchParams.QueryOptions.Comparisons.Any()) {
                query = AddQueryOptions(query, searchParams.QueryOptions, dbContext);
            }

            // With any other SortOrder value the query is left unordered.
            if (searchParams.SortOrder == SortOrder.Ascending) {
                query = query.OrderBy(ev => ev.Timestamp);
            } else if (searchParams.SortOrder == SortOrder.Descending) {
                query = query.OrderByDescending(ev => ev.Timestamp);
            }

            return query;
        }

        private IQueryable<EventModel> AddQueryOptions(IQueryable<EventModel> query, EventQueryOptions queryOptions, EventDbContext dbContext) {
            // Each group becomes its own Where, so the groups combine with AND. For example, [[A,
            // B], [C]] becomes (A || B) && C.
            foreach (var comparison in queryOptions.Comparisons) {
                // Starting from False makes the first Or yield just that item. A group with no
                // items stays false and filters out every event.
                Expression<Func<EventModel, bool>> predicate = PredicateBuilder.False<EventModel>();

                foreach (var comparisonItem in comparison) {
                    string propertyName = comparisonItem.ColumnName;
                    object data = comparisonItem.Data;
                    ArchiveDbDataComparisonTypes dbDataComparisonType = comparisonItem.DbDataComparisonType;
                    predicate = ConstructQueryFromEventQueryOption(predicate, propertyName, data, dbDataComparisonType);
                }

                query = query.Where(predicate);
            }
            return query;
        }


        /// Here we handle various types of constraints list.
        private ExpressionStarter<EventModel> ConstructQueryFromEventQueryOption(ExpressionStarter<EventModel> predicate, string propertyName, object data, ArchiveDbDataComparisonTypes dbDataComparisonType) {
            // The numeric cases parse the data's text with double.Parse and compare it to the
            // field read as a double.
            switch (dbDataComparisonType) {
                case ArchiveDbDataComparisonTypes.Bigger:
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetDouble()
                        > double.Parse(data.ToString()));
                    break;
                case ArchiveDbDataComparisonTypes.BiggerOrEqual:
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetDouble()
                        >= double.Parse(data.ToString()));
                    break;
                case ArchiveDbDataComparisonTypes.Smaller:
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetDouble()
                        < double.Parse(data.ToString()));
                    break;
                case ArchiveDbDataComparisonTypes.SmallerOrEqual:
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetDouble()
                        <= double.Parse(data.ToString()));
                    break;
                // Equal and NotEqual compare the field's text with the data's text exactly, case
                // included.
                case ArchiveDbDataComparisonTypes.Equal:
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetString()
                        == data.ToString());
                    break;
                case ArchiveDbDataComparisonTypes.NotEqual:
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetString()
                        != data.ToString());
                    break;
                case ArchiveDbDataComparisonTypes.Like:
                    // Like trims '%' from both ends, then does a case-sensitive substring test.
                    // For example, "%abc%" matches any text containing "abc", while a '%' in the
                    // middle stays a literal character.
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetString().Contains(data.ToString().Trim('%')));
                    break;
                case ArchiveDbDataComparisonTypes.InRangeInclusive:
                    // The data is JSON for a Tuple, e.g. {"Item1":5,"Item2":10}, which matches
                    // field values 5 through 10 inclusive. It is deserialized once, outside the
                    // lambda, so the query captures the pair.
                    var numbers = JsonSerializer.Deserialize<Tuple<int, int>>(data.ToString() ?? string.Empty);
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetInt32() <= numbers.Item2 &&
                                                       ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetInt32() >= numbers.Item1);
                    break;
                case ArchiveDbDataComparisonTypes.Containing:
                    // Containing matches case-insensitively against the field's text, whatever its
                    // JSON type: GetString translates to PostgreSQL's ->>, which gives any value as
                    // text.
                    predicate = predicate.Or(ev => ev.JsonEvent.RootElement.GetProperty(CoreEventElementPropertyName).GetProperty(RawEventElementPropertyName).GetProperty(propertyName).GetString().ToLower().Contains(data.ToString().ToLower()));
                    break;
                default:
                    // An unknown comparison type throws here, and the exception propagates out of
                    // ConstructQuery.
                    throw new ArgumentOutOfRangeException(nameof(dbDataComparisonType), dbDataComparisonType, null);
            }
            return predicate;
        }
    }
}
