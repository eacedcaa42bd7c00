/*
 * Reads and writes schedule rows in the EF Core context, one schedule per system ID lookup. Each
 * write saves at once.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace OtherVersion;

/// <inheritdoc cref="IScheduleRepository"/>
internal class ScheduleRepository : IScheduleRepository
{
    private readonly ApplicationDbContext _context;

    public ScheduleRepository(ApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<ScheduleModel> GetScheduleBySystemIdAsync(Guid systemId)
    {
        // Returns the first match, or null when the system has no schedule.
        return await _context.Schedule.FirstOrDefaultAsync(schedule => schedule.SystemId.Equals(systemId));
    }

    public async Task AddScheduleAsync(ScheduleModel schedule)
    {
        await _context.Schedule.AddAsync(schedule);
        await _context.SaveChangesAsync();
    }

    public async Task Update(ScheduleModel schedule)
    {
        // EF Core's Update attaches the entity if it is untracked and marks all of its properties
        // as modified, so the whole row is written.
        _context.Schedule.Update(schedule);
        await _context.SaveChangesAsync();
    }
}
