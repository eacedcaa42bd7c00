namespace LongTermDatabaseService.Services.Migration;

public interface IMigrationService
{
    /// <summary>
    /// Brings the settings database and every event database to the latest migration.
    /// </summary>
    Task MigrateDatabaseAsync(CancellationToken cancellationToken);

    /// <summary>
    /// State of the last run: NotStarted before the first one.
    /// </summary>
    Task<MigrationStatus> GetMigrationStatusAsync();
}
