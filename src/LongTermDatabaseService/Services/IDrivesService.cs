/*
 * Service contract for a system's drives: list them, update them with an optional force, and get
 * the drives in use.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services;

public interface IDrivesService
{
    Task<List<DriveModel>> GetDrivesAsync(Guid systemId);
    Task<bool> UpdateDrivesAsync(Guid systemId, IEnumerable<DriveModel> requestDrives, bool forceUpdate);
    Task<List<Drive>> GetUsedDrivesAsync(Guid systemId);
}
