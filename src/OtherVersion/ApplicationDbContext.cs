/*
 * Entity Framework context for users, drives, schedules, storage and notification settings, last
 * saved event times and migration records. Each new instance applies any pending migrations to its
 * database before use.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace OtherVersion;

internal class ApplicationDbContext : DbContext
{
    public DbSet<UserModel> Users { get; init; } = null!;

    public DbSet<DriveModel> Drives { get; init; } = null!;

    public DbSet<ScheduleModel> Schedule { get; init; } = null!;

    public DbSet<EventStorageSettingsModel> EventStorageSettings { get; init; } = null!;

    public DbSet<LastSavedEventTimeModel> LastSavedEventsTime { get; init; } = null!;

    public DbSet<NotificationSettingsModel> NotificationSettings { get; init; } = null!;

    public DbSet<MigrationRecordModel> Migrations { get; init; } = null!;

    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) :
        base(options)
    {
        // This runs on every construction, so the schema is current whenever a repository gets a
        // context; a failed migration throws from the constructor.
        Database.Migrate();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Seed data with the fixed key 1: migrations insert this user once and update the row when
        // these values change.
        UserModel user = new()
        {
            Id = 1,
            UserName = "root",
            PasswordHash = "e3b021cf675f0899c37facfd21ee4521f41936ef885fcc8988be15649731e707"
        };

        modelBuilder.Entity<UserModel>()
            .HasData(user);
    }
}
