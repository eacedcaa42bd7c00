/*
 * Data access for drive records: add one, update a batch and get back a bool, and look drives up
 * by ids, by system, by roles, or one by system and id.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Репозиторий дисков ДБ
    /// </summary>
    internal interface IDriveRepository
    {
        Task<bool> UpdateAsync(IEnumerable<DriveModel> drives);
        Task AddAsync(DriveModel drive);
        Task<List<DriveModel>> GetAsync(IEnumerable<Guid> ids);
        Task<List<DriveModel>> GetAsync(Guid systemId);
        Task<List<DriveModel>> GetAsync(IEnumerable<DriveRole> driveRoles);
        Task<DriveModel> GetOrDefaultAsync(Guid systemId, Guid id);
    }
}
