using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services.Schedule;

public interface IScheduleService
{
    /// <summary>
    /// The system's schedule, or a default one that is not stored.
    /// </summary>
    Task<ScheduleModel> GetScheduleAsync(Guid systemId);

    /// <summary>
    /// Replaces the stored schedule of schedule.SystemId, or adds it.
    /// </summary>
    Task UpdateScheduleAsync(ScheduleModel schedule);
}
