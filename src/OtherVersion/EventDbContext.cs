/*
 * A separate context that holds only events; like the main context, it applies pending migrations
 * whenever an instance is created.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace OtherVersion;

internal class EventDbContext : DbContext
{
    public DbSet<EventModel> Events { get; init; } = null!;

    public EventDbContext(DbContextOptions<EventDbContext> options) :
        base(options)
    {
        Database.Migrate();
    }
}
