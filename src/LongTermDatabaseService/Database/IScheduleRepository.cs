/*
 * Synchronization schedule of a system: looked up by system id, added, or updated.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    internal interface IScheduleRepository
    {
        Task<ScheduleModel> GetOrDefaultAsync(Guid systemId);
        Task AddAsync(ScheduleModel schedule);
        Task UpdateAsync(ScheduleModel schedule);
    }
}
