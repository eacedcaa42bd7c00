/*
 * Entity Framework context for stored events; constructing it first applies any pending migrations
 * to its database.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace EventFrameStorage;

internal class EventDbContext : DbContext
{
    public DbSet<EventModel> Events { get; init; }

    public EventDbContext(DbContextOptions<EventDbContext> options) : base(options)
    {
        Database.Migrate();
    }
}
