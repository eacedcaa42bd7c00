/*
 * Loads and stores the schedule of a system, looked up by system ID. Add and Update save to the
 * application database immediately.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace LongTermDatabaseService.Database
{
    internal class ScheduleRepository : IScheduleRepository
    {
        private readonly ApplicationDbContext _appContext;

        public ScheduleRepository( ApplicationDbContext appContext ) {
            _appContext = appContext;
        }

        public async Task<ScheduleModel?> GetOrDefaultAsync( Guid systemId ) {
            // Returns null when the system has no schedule. If several rows share a system ID, the
            // one returned is not fixed.
            return await _appContext.Schedule
                .FirstOrDefaultAsync( schedule => schedule.SystemId.Equals( systemId ) );
        }

        public async Task AddAsync( ScheduleModel schedule ) {
            await _appContext.Schedule.AddAsync( schedule );
            await _appContext.SaveChangesAsync();
        }

        public async Task UpdateAsync( ScheduleModel schedule ) {
            _appContext.Schedule.Update( schedule );
            await _appContext.SaveChangesAsync();
        }
    }
}
