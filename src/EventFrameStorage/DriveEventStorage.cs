/*
 * Stores and fetches event frame files on the drives the repository returns for a system, under
 * mount, app folder, system id, event type id, date and frame id. Saving writes to the main and
 * duplicate drives, and uses the reserve drive only when both fail. Reading tries each drive in
 * turn and returns the first file found. Cleanup deletes date folders older than a cutoff on every
 * drive. All three methods build paths with BuildFramePath, so they agree on the folder layout.
 */
using LongTermDatabaseService.Models;
using LongTermDatabaseService.EventFrame;
using Microsoft.Extensions.Logging;

namespace EventFrameStorage;

internal class DriveEventStorage(
    DriveRepository drives,
    Microsoft.Extensions.Configuration.IConfiguration configuration,
    ILogger<DriveEventStorage> logger) : EventStorageBase
{
    private readonly DriveRepository _drives = drives;
    private readonly ILogger<DriveEventStorage> _logger = logger;
    /// <summary>
    /// Brand and app name are joined with no separator into one folder name placed directly under
    /// each mount point.
    /// </summary>
    private readonly string _appFolderName = configuration.GetValue<string>("Application:Brand")! 
                                         + configuration.GetValue<string>("Application:AppName")!;

    public async Task<byte[]?> ReadEventFrameAsync(Guid systemId, EventModel eventModel)
    {
        var drives = await _drives.GetUsedDrivesAsync(systemId).ConfigureAwait(false);
        
        foreach (var drive in drives)
        {
            var eventPath = BuildFramePath(drive.MountPoint, systemId, eventModel.EventId, eventModel.Timestamp, eventModel.Id);

            try
            {
                var bytes = await File.ReadAllBytesAsync(eventPath).ConfigureAwait(false);

                return bytes;
            }
            catch (DirectoryNotFoundException)
            {
                // A missing folder or file only means this drive lacks the frame, so the next
                // drive is tried; any other IO error propagates to the caller.
                continue;
            }
            catch (FileNotFoundException)
            {
                continue;
            }
        }

        // Reached only when no drive held the frame; returning null rather than throwing tells the
        // caller the frame is absent.
        _logger.LogWarning("Frame for event with params {EventTypeId}, {Timestamp}, {EventId} not found",
            eventModel.EventId, eventModel.Timestamp.ToString("yyyy-MM-dd"), eventModel.Id);

        return null;
    }

    public async Task SaveEventFrameAsync(Guid systemId, EventWithFrame eventWithFrame)
    {
        var drives = await _drives.GetUsedDrivesAsync(systemId).ConfigureAwait(false);

        var mainDrive = drives.FirstOrDefault(drive => drive.DriveRole == DriveRole.Main);
        var duplicateDrive = drives.FirstOrDefault(drive => drive.DriveRole == DriveRole.Duplicate);
        var reserveDrive = drives.FirstOrDefault(drive => drive.DriveRole == DriveRole.Reserved);
        
        // Main and duplicate are both written whatever the other's result, so a frame normally
        // exists twice. A missing role gives a null drive, which WriteFrameAsync reports as a
        // failed write.
        var mainResult = await WriteFrameAsync(mainDrive!, systemId, eventWithFrame).ConfigureAwait(false); 
        var duplicateResult = await WriteFrameAsync(duplicateDrive!, systemId, eventWithFrame).ConfigureAwait(false);

        // If main fails but duplicate succeeds, nothing more is written and no exception is
        // raised.
        if (!mainResult && !duplicateResult)
        {
            var reservedResult = await WriteFrameAsync(reserveDrive!, systemId, eventWithFrame).ConfigureAwait(false);
            
            if (!reservedResult)
            {
                throw new EventSavingException("Failed to save event frame");
            }
        }
    }
    
    public async Task CleanupOldFramesAsync(Guid systemId, Guid eventTypeId, DateTime dateTime)
    {
        var drives = await _drives.GetUsedDrivesAsync(systemId).ConfigureAwait(false);

        foreach (var drive in drives)
        {
            var folder = BuildFramePath(drive.MountPoint, systemId, eventTypeId);
            
            if (Directory.Exists(folder))
            {
                // Folder names are yyyy-MM-dd, so sorting them as text also sorts them by date,
                // oldest first.
                var directories
                    = Directory.GetDirectories(folder).OrderBy(directoryName => directoryName);

                foreach (var directory in directories)
                {
                    var directoryInfo = new DirectoryInfo(directory);

                    var isSuccess = DateTime.TryParse(directoryInfo.Name, out var date);

                    // The first folder on or after the cutoff ends the loop because every later
                    // folder is newer; each folder before it is deleted recursively with its
                    // frames.
                    if (date >= dateTime)
                    {
                        break;
                    }

                    Directory.Delete(directory, true);
                }
            }
        }
    }

    private string BuildFramePath(string mount, Guid systemId, Guid eventTypeId, DateTime? date = null, Guid? eventId = null)
    {
        // Each optional argument adds one level: without a date this returns the event type folder
        // that cleanup scans, and without eventId it returns the date folder that a write creates.
        var folder = Path.Combine(mount, _appFolderName, systemId.ToString(), eventTypeId.ToString());

        if (!date.HasValue)
        {
            return folder;
        }

        var folderDate = date.Value.ToString("yyyy-MM-dd");
        folder = Path.Combine(folder, folderDate);

        if (!eventId.HasValue)
        {
            return folder;
        }

        folder = Path.Combine(folder, eventId.ToString()!);

        return folder;
    }
    
    private async Task<bool> WriteFrameAsync(DriveEntry drive, Guid systemId, EventWithFrame eventWithFrame)
    {
         // A null drive counts as a failed write, so the caller can fall back to the next role.
         if (drive == null)
         {
             return false;
         }
        
        try
        {
            var folder = BuildFramePath(drive.MountPoint, systemId, eventWithFrame.EventId, eventWithFrame.Timestamp);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        
            var path = Path.Combine(folder, eventWithFrame.Id.ToString());
            
            await File.WriteAllBytesAsync(path, eventWithFrame.Frame).ConfigureAwait(false);

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "Error writing event frame to drive (96F65124-0822-4C1F-92CE-CC444EE06D19)");
            
            return false;
        }
    }
}
