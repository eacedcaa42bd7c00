using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Events of a system, kept in the event databases of its drives
    /// </summary>
    internal interface IEventRepository
    {
        Task AddRangeAsync(Guid systemId, IEnumerable<EventModel> events);
        Task<List<EventModel>> GetAsync(Guid systemId, EventSearchParams searchParams);
        Task<List<EventModel>> GetAsync(Guid systemId);
        Task DeleteAsync(Guid systemId, Guid eventId, DateTime deleteToTime);
    }
}
