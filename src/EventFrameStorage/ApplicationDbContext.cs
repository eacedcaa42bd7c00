/*
 * Entity Framework context for users, drives, schedule, storage and notification settings, last
 * saved event times and migration records. Constructing it applies pending migrations, and the
 * model seeds a root user so that user exists once migrations have run.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace EventFrameStorage;

internal class ApplicationDbContext : DbContext
{
    public DbSet<UserModel> Users { get; init; }
    public DbSet<DriveModel> Drives { get; init; }
    public DbSet<ScheduleModel> Schedule { get; init; }
    public DbSet<EventStorageSettingsModel> EventStorageSettings { get; init; }
    public DbSet<LastSavedEventTimeModel> LastSavedEventsTime { get; init; }
    public DbSet<NotificationSettingsModel> NotificationSettings { get; init; }
    
    public DbSet<MigrationRecord> Migrations { get; init; }

    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
    {
        Database.Migrate();
    }
    
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The seed row uses a fixed key of 1, which HasData needs to track the row across
        // migrations.
        var root = new UserModel
        {
            Id = 1,
            UserName = "root",
            PasswordHash = "e3b021cf675f0899c37facfd21ee4521f41936ef885fcc8988be15649731e707"
        };
        
        modelBuilder.Entity<UserModel>().HasData(root);
    }
}
