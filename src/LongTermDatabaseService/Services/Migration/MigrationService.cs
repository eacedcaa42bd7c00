/*
 * Brings every database up to its latest schema and records how the run ended, for status queries.
 * The settings database is migrated first, then the event database list is refreshed, then each
 * event database of any system that has a drive in the Main, Duplicate or Reserved role. Any
 * failure, including cancellation, sets the status to Error and is rethrown to the caller.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace LongTermDatabaseService.Services.Migration;

/// <summary>
/// Migrates the settings database, then the event database of every active drive. The status is
/// static, so it outlives the request scope that ran the migration.
/// </summary>
internal class MigrationService : IMigrationService
{
    /// <summary>
    /// Shared by all instances; volatile, so a status read on another thread sees the latest write.
    /// </summary>
    private static volatile MigrationStatus _status = MigrationStatus.NotStarted;

    private readonly ApplicationDbContext _appContext;
    private readonly IDriveRepository _driveRepository;
    private readonly IEventDbController _eventDbController;
    private readonly IEventDbContextProvider _eventDbContextProvider;

    public MigrationService(ApplicationDbContext appContext, IDriveRepository driveRepository,
        IEventDbController eventDbController, IEventDbContextProvider eventDbContextProvider)
    {
        _appContext = appContext;
        _driveRepository = driveRepository;
        _eventDbController = eventDbController;
        _eventDbContextProvider = eventDbContextProvider;
    }

    public async Task MigrateDatabaseAsync(CancellationToken cancellationToken)
    {
        _status = MigrationStatus.InProgress;
        try
        {
            await _appContext.Database.MigrateAsync(cancellationToken);
            // Creates the event databases that are missing before they are migrated.
            await _eventDbController.UpdateDatabaseListAsync();

            var activeDrives = await _driveRepository.GetAsync(new[] { DriveRole.Main, DriveRole.Duplicate, DriveRole.Reserved });
            // Distinct, so a system with several active drives is visited only once; GetContexts
            // then gives one context per event database of that system.
            foreach (var systemId in activeDrives.Select(drive => drive.SystemId).Distinct())
            {
                foreach (var dbContext in _eventDbContextProvider.GetContexts(systemId))
                {
                    // Each context is disposed right after its own migration rather than at the
                    // end of the loop.
                    await using (dbContext)
                    {
                        await dbContext.Database.MigrateAsync(cancellationToken);
                    }
                }
            }

            _status = MigrationStatus.Completed;
        }
        catch
        {
            _status = MigrationStatus.Error;
            throw;
        }
    }

    public Task<MigrationStatus> GetMigrationStatusAsync() => Task.FromResult(_status);
}
