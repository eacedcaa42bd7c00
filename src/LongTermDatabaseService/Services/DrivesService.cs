/*
 * Keeps each system's stored drive list and drive roles in step with the drives the info provider
 * reports. Every read of a system's drives first stores any newly seen mount point with role None.
 * An update first checks, unless forced, whether drives that are given a role already hold an
 * archive configuration file. It then tries the requested roles on a fresh copy and rejects
 * unknown ids or a role taken twice. Only after that does it patch the stored records.
 * GetUsedDrivesAsync pairs the stored roles with live free and total space from the provider.
 */
using LongTermDatabaseService.Database;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LongTermDatabaseService.Services;

using Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Storage;

internal class DrivesService : IDrivesService
{
    private readonly IDriveRepository _driveRepository;
    private readonly IConfiguration _configuration;
    private readonly IDrivesInfoProvider _drivesInfoProvider;

    public DrivesService(IDriveRepository driveRepository, IConfiguration configuration, IDrivesInfoProvider drivesInfoProvider)
    {
        _driveRepository = driveRepository;
        _configuration = configuration;
        _drivesInfoProvider = drivesInfoProvider;
    }

    /// <summary>
    /// Newly detected drives are stored before the read. The result therefore holds every drive the
    /// provider reports now, plus stored drives that are no longer reported, since none are
    /// removed.
    /// </summary>
    public async Task<List<DriveModel>> GetDrivesAsync(Guid systemId)
    {
        await AddDefaultDriveModelsIfNeededAsync(systemId);
        return await _driveRepository.GetAsync(systemId);
    }

    /// <summary>
    /// Without forceUpdate, the call throws InvalidOperationException when a drive that is getting
    /// a role already holds an archive file; the message is the comma-separated list of mount
    /// points. It returns false when a request id is unknown for the system or when two drives
    /// would share a role.
    /// </summary>
    public async Task<bool> UpdateDrivesAsync(Guid systemId, IEnumerable<DriveModel> requestDrives, bool forceUpdate)
    {
        if (!forceUpdate)
        {
            var driveNames = await GetDriveNamesWithArchiveAsync(systemId, requestDrives);
            if (!string.IsNullOrEmpty(driveNames))
            {
                throw new InvalidOperationException(driveNames);
            }
        }

        var isDrivesUpdated = await TryUpdateConfigAsync(systemId, requestDrives);
        if (!isDrivesUpdated)
        {
            return false;
        }

        // Records are loaded by id only, not filtered by system, and each one is moved to
        // systemId. First always finds a match because every loaded record was fetched by a
        // request id; if an id is repeated, the first request entry wins.
        var ids = requestDrives.Select(drive => drive.Id);
        var drives = await _driveRepository.GetAsync(ids);

        foreach (var driveToPatch in drives)
        {
            var requestDrive = requestDrives.First(d => d.Id == driveToPatch.Id);
            driveToPatch.DriveRole = requestDrive.DriveRole;
            driveToPatch.SystemId = systemId;
        }

        return await _driveRepository.UpdateAsync(drives);
    }

    public async Task<List<Drive>> GetUsedDrivesAsync(Guid systemId)
    {
        var configDrives = await GetDrivesAsync(systemId);

        var usedDrives = configDrives.Where(drive => drive.DriveRole != DriveRole.None);

        var modelDrives = new List<Drive>();
        foreach (var usedDrive in usedDrives)
        {
            var modelDrive = new Drive
            {
                DriveRole = usedDrive.DriveRole,
                FreeSpace = _drivesInfoProvider.GetDriveFreeSpace(usedDrive.MountPoint),
                TotalSpace = _drivesInfoProvider.GetDriveTotalSpace(usedDrive.MountPoint),
                MountPoint = usedDrive.MountPoint,
                SystemId = usedDrive.SystemId,
            };
            modelDrives.Add(modelDrive);
        }

        return modelDrives;
    }

    /// <summary>
    /// Builds a comma-separated list of mount points, such as "D:\, E:\", with one entry per drive
    /// that is stored for this system, whose requested role is not None, and whose archive folder,
    /// named from the Application:Brand setting plus "Archive", contains the archive configuration
    /// file. An empty string means no such drive.
    /// </summary>
    private async Task<string> GetDriveNamesWithArchiveAsync(Guid systemId, IEnumerable<DriveModel> drivesToPatch)
    {
        var driveNamesWithArchive = string.Empty;
        var brandName = _configuration.GetValue<string>("Application:Brand");
        
        foreach (var drive in drivesToPatch)
        {
            var driveModel = await _driveRepository.GetOrDefaultAsync(systemId, drive.Id);
            var isUnknownOrSetToNone = driveModel == null || (drive.DriveRole == DriveRole.None);
            if (isUnknownOrSetToNone)
            {
                continue;
            }

            var archiveFilePath = Path.Combine(driveModel.MountPoint, brandName + "Archive", SysPaths.ArchiveLogicDriveConfigFileName);

            if (!File.Exists(archiveFilePath))
            {
                continue;
            }

            if (driveNamesWithArchive != string.Empty)
            {
                driveNamesWithArchive += ", ";
            }

            driveNamesWithArchive += driveModel.MountPoint;
        }

        return driveNamesWithArchive;
    }

    /// <summary>
    /// Drives that are already stored are left unchanged, so repeated calls add each mount point
    /// only once.
    /// </summary>
    private async Task AddDefaultDriveModelsIfNeededAsync(Guid systemId)
    {
        var driveInfos = _drivesInfoProvider.GetAvailableDrives();

        var drivesInConfiguration = await _driveRepository.GetAsync(systemId);

        foreach (var driveInfo in driveInfos)
        {
            // Mount points are compared with ordinary string equality, so the match is
            // case-sensitive.
            var alreadyExists = drivesInConfiguration
                .FirstOrDefault(x => (x.MountPoint == driveInfo.RootDirectory.FullName)) != null;
            if (alreadyExists)
            {
                continue;
            }

            var defaultDriveModel = CreateDefaultDriveModel(systemId, driveInfo);
            await _driveRepository.AddAsync(defaultDriveModel);
        }
    }

    /// <summary>
    /// The roles are applied to a copy read through GetDrivesAsync, which may itself store new
    /// default drives. The whole resulting set is checked, so a requested role can clash with a
    /// role already held by a drive that is not in the request.
    /// </summary>
    private async Task<bool> TryUpdateConfigAsync(Guid systemId, IEnumerable<DriveModel> requestDrives)
    {
        var drivesConfigCopy = await GetDrivesAsync(systemId);

        foreach (var requestDrive in requestDrives)
        {
            var model = drivesConfigCopy.FirstOrDefault(drive => drive.Id.Equals(requestDrive.Id));

            if (model == null)
            {
                return false;
            }

            model.DriveRole = requestDrive.DriveRole;
        }

        return CheckConfigForConflicts(drivesConfigCopy);
    }

    /// <summary>
    /// Returns false as soon as a non-None role appears a second time. For example, roles [X, None,
    /// None, X] fail at the fourth entry. None is never added to the list, so any number of drives
    /// may have no role.
    /// </summary>
    private static bool CheckConfigForConflicts(IEnumerable<DriveModel> newDriveSettings)
    {
        var settingsWithRole = new List<DriveRole>();
        foreach (var config in newDriveSettings)
        {
            var conflict = settingsWithRole.Contains(config.DriveRole);
            if (conflict)
            {
                return false;
            }

            if (config.DriveRole != DriveRole.None)
            {
                settingsWithRole.Add(config.DriveRole);
            }
        }

        return true;
    }

    /// <summary>
    /// Each new drive gets a fresh id and role None, so it counts as unused until an update assigns
    /// it a role.
    /// </summary>
    private DriveModel CreateDefaultDriveModel(Guid systemId, DriveInfo driveInfo)
    {
        var driveModel = new DriveModel
        {
            Id = Guid.NewGuid(),
            SystemId = systemId,
            DriveRole = DriveRole.None,
            MountPoint = driveInfo.RootDirectory.FullName
        };
        return driveModel;
    }
}
