/*
 * Reads and writes drive records through the settings context. Writes save at once. Reads filter
 * by record ids, by system id or by drive role, and EF Core turns them into SQL, with Contains
 * over a collection becoming a membership test on the column.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Репозиторий дисков ДБ
    /// </summary>
    internal class DriveRepository : IDriveRepository
    {
        /// <summary>
        /// Every call goes through this one context instance, so entities tracked by one call stay
        /// tracked for later calls on the same repository.
        /// </summary>
        private readonly ApplicationDbContext _appContext;

        /// <inheritdoc cref="DriveRepository"/>
        public DriveRepository(ApplicationDbContext appContext)
        {
            _appContext = appContext;
        }

        /// <inheritdoc cref="IDriveRepository.UpdateAsync"/>
        public async Task<bool> UpdateAsync(IEnumerable<DriveModel> drives)
        {
            // UpdateRange marks each drive as modified by its key, so all columns are written. A
            // drive whose Id is not in the table makes SaveChangesAsync throw instead of inserting
            // a row.
            _appContext.Drives.UpdateRange(drives);
            await _appContext.SaveChangesAsync();

            // The result is true whenever the save completes; failures surface as exceptions.
            return true;
        }

        /// <inheritdoc cref="IDriveRepository.AddAsync"/>
        public async Task AddAsync(DriveModel drive)
        {
            await _appContext.Drives.AddAsync(drive);
            // AddAsync only starts tracking the drive; this save is what writes the row.
            await _appContext.SaveChangesAsync();
        }

        /// <inheritdoc cref="IDriveRepository.GetAsync(IEnumerable{Guid})"/>
        public async Task<List<DriveModel>> GetAsync(IEnumerable<Guid> ids) => await _appContext.Drives.Where(drive => ids.Contains(drive.Id)).ToListAsync();

        /// <inheritdoc cref="IDriveRepository.GetAsync(Guid)"/>
        /// <remarks>
        /// Not tracked: the daily frame removal reads it through a context that lives as long as the
        /// service, and must see the roles stored since.
        /// </remarks>
        public async Task<List<DriveModel>> GetAsync(Guid systemId) => await _appContext.Drives.AsNoTracking().Where(drive => drive.SystemId.Equals(systemId)).ToListAsync();
        
        /// <inheritdoc cref="IDriveRepository.GetAsync(IEnumerable{DriveRole})"/>
        /// <remarks>
        /// Not tracked: the event database list reads it through a context that lives as long as the
        /// service, and must see the roles stored since.
        /// </remarks>
        public async Task<List<DriveModel>> GetAsync(IEnumerable<DriveRole> driveRoles) => await _appContext.Drives.AsNoTracking().Where(drive => driveRoles.Contains(drive.DriveRole)).ToListAsync();

        /// <inheritdoc cref="IDriveRepository.GetOrDefaultAsync"/>
        public async Task<DriveModel> GetOrDefaultAsync(Guid systemId, Guid id) => await _appContext.Drives.FirstOrDefaultAsync(drive => drive.Id.Equals(id) && drive.SystemId.Equals(systemId));
    }
}
