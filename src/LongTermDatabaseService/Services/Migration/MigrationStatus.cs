/*
 * Lists the states a migration checkpoint can record.
 */
namespace LongTermDatabaseService.Services.Migration;

public enum MigrationStatus
{
    /// <summary>
    /// Implicitly zero, so default(MigrationStatus) is Completed.
    /// </summary>
    Completed,
    Error,
    InProgress,
    NotStarted,
}
