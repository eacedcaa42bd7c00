/*
 * Reads and writes one synchronization schedule per system through IScheduleRepository. Reads fall
 * back to an unsaved default. Writes update the stored row in place, or add the given model when
 * no row exists.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services.Schedule;

/// <summary>
/// One synchronization schedule per system. Without one, reads get a default that is never stored.
/// </summary>
internal class ScheduleService : IScheduleService
{
    private const int DefaultSyncPeriodInHours = 24;

    private readonly IScheduleRepository _scheduleRepository;

    public ScheduleService(IScheduleRepository scheduleRepository)
    {
        _scheduleRepository = scheduleRepository;
    }

    public async Task<ScheduleModel> GetScheduleAsync(Guid systemId)
    {
        var schedule = await _scheduleRepository.GetOrDefaultAsync(systemId);

        // Example: a system with no stored schedule gets a start of 00:00 and a 24-hour period,
        // and nothing is written.
        return schedule ?? new ScheduleModel
        {
            SystemId = systemId,
            SyncStartTime = TimeSpan.Zero,
            SyncPeriodInHours = DefaultSyncPeriodInHours
        };
    }

    public async Task UpdateScheduleAsync(ScheduleModel schedule)
    {
        var oldSchedule = await _scheduleRepository.GetOrDefaultAsync(schedule.SystemId);
        if (oldSchedule != null)
        {
            // Only the start time and period are copied onto the loaded row, so any other values
            // in the incoming model are ignored on update.
            oldSchedule.SyncStartTime = schedule.SyncStartTime;
            oldSchedule.SyncPeriodInHours = schedule.SyncPeriodInHours;
            await _scheduleRepository.UpdateAsync(oldSchedule);
        }
        else
        {
            await _scheduleRepository.AddAsync(schedule);
        }
    }
}
