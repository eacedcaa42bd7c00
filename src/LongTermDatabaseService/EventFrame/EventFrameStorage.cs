/*
 * Keeps event frames as files under mount point, root folder, system, event type, date and frame
 * id on each drive a system uses. Saving writes to the main and duplicate drives and falls back to
 * the reserve drive only when both fail. Reading returns the first copy found, and deletion
 * removes whole date folders older than a cutoff. All paths come from ConstructPath, so the three
 * operations share one layout.
 */
using LongTermDatabaseService.Exceptions;
using LongTermDatabaseService.Models;
using LongTermDatabaseService.Services;

namespace LongTermDatabaseService.EventFrame;

class EventFrameStorage : IEventFrameStorage
{
    private const string DateFolderFormat = "yyyy-MM-dd";

    private readonly IDrivesService _drivesService;
    private readonly ILogger<EventFrameStorage> _logger;
    /// <summary>
    /// Brand and app name are joined with no separator into one folder that sits directly under
    /// every mount point.
    /// </summary>
    private readonly string _storageRootFolder;

    public EventFrameStorage(IDrivesService drivesService, IConfiguration configuration, ILogger<EventFrameStorage> logger)
    {
        _drivesService = drivesService;
        _logger = logger;

        var brandDomain = configuration.GetValue<string>("Application:Brand");
        var appName = configuration.GetValue<string>("Application:AppName");

        _storageRootFolder = brandDomain + appName;
    }

    public async Task<byte[]?> GetOrDefaultAsync(Guid systemId, EventModel eventModel)
    {
        var usedDrives = await _drivesService.GetUsedDrivesAsync(systemId);

        // Drives are tried in the order the drives service returns them, and the first readable
        // copy wins; only a missing folder or file moves on to the next drive, while other errors
        // reach the caller.
        foreach (var drive in usedDrives)
        {
            try
            {
                var path = ConstructPath(drive.MountPoint, systemId, eventModel.EventId, eventModel.Timestamp, eventModel.Id);
                var frame = await File.ReadAllBytesAsync(path);
                return frame;
            }
            catch (DirectoryNotFoundException)
            {
                // Если каталог не найден, попробовать прочитать с других дисков
            }
            catch (FileNotFoundException)
            {
                // Если кадр не найден, попробовать прочитать с других дисков
            }
        }

        // Reached only when no drive holds the file, so callers get null rather than an exception.
        _logger.LogWarning("Frame for event with params {EventTypeId}, {Timestamp}, {EventId} not found",
            eventModel.EventId, eventModel.Timestamp.ToString(DateFolderFormat), eventModel.Id);
        return null;
    }

    public async Task SaveAsync(Guid systemId, EventWithFrame eventWithFrame)
    {
        const string defaultErrorMessage = "Failed to save event frame";

        var usedDrives = await _drivesService.GetUsedDrivesAsync(systemId);

        var mainDrive = usedDrives.FirstOrDefault(drive => drive.DriveRole == DriveRole.Main);
        var duplicateDrive = usedDrives.FirstOrDefault(drive => drive.DriveRole == DriveRole.Duplicate);
        var reserveDrive = usedDrives.FirstOrDefault(drive => drive.DriveRole == DriveRole.Reserved);

        // Both primary writes are always attempted, so a successful write to main still writes the
        // duplicate; a missing drive counts as a failed write.
        bool isSavedToMain = await TryWriteFrameToDriveAsync(mainDrive, systemId, eventWithFrame);
        bool isSavedToDuplicate = await TryWriteFrameToDriveAsync(duplicateDrive, systemId, eventWithFrame);

        // The reserve is used only if neither main nor duplicate got the frame; if it is also
        // missing or fails, the save throws.
        var needSaveToReserve = isSavedToMain == false && isSavedToDuplicate == false;

        if (needSaveToReserve)
        {
            var isSavedToReserve = await TryWriteFrameToDriveAsync(reserveDrive, systemId, eventWithFrame);

            if (isSavedToReserve == false)
                throw new EventSavingException(defaultErrorMessage);
        }
    }

    public async Task DeleteAsync(Guid systemId, Guid eventTypeId, DateTime deleteToTime)
    {
        var usedDrives = await _drivesService.GetUsedDrivesAsync(systemId);

        foreach (var drive in usedDrives)
        {
            var eventTypeDirectoryPath = ConstructPath(drive.MountPoint, systemId, eventTypeId);
            var directoryExists = Directory.Exists(eventTypeDirectoryPath);

            if (directoryExists == false)
                continue;

            // Sorting full paths puts the yyyy-MM-dd folders in date order, which lets the loop
            // stop at the first folder on or after the cutoff.
            var datesDirectories = Directory.GetDirectories(eventTypeDirectoryPath)
                .OrderBy(directoryName => directoryName);

            foreach (var dateDirectory in datesDirectories)
            {
                var dateDirectoryInfo = new DirectoryInfo(dateDirectory);

                // Folders whose names do not parse as dates are left in place.
                var dateConvertingOk = DateTime.TryParse(dateDirectoryInfo.Name, out var date);

                if (dateConvertingOk == false)
                    continue;

                if (date >= deleteToTime)
                    break;

                // Recursive delete removes every frame stored for that day.
                Directory.Delete(dateDirectory, true);
            }
        }
    }

    private string ConstructPath(string mountPoint, Guid systemId, Guid eventTypeId, DateTime? eventTimestamp = null, Guid? eventId = null)
    {
        // Each optional argument adds one level: no timestamp gives the event-type folder, a
        // timestamp alone gives the date folder, and both give the frame file path.
        var eventTypeDirectoryPath = Path.Combine(mountPoint, _storageRootFolder, systemId.ToString(), eventTypeId.ToString());

        if (eventTimestamp is null)
            return eventTypeDirectoryPath;

        var datePath = eventTimestamp.Value.ToString(DateFolderFormat);
        var eventTypeDatePath = Path.Combine(eventTypeDirectoryPath, datePath);

        if (eventId is null)
            return eventTypeDatePath;

        var fullEventPath = Path.Combine(eventTypeDatePath, eventId.Value.ToString());

        return fullEventPath;
    }

    private async Task<bool> TryWriteFrameToDriveAsync(Drive? drive, Guid systemId, EventWithFrame eventWithFrame)
    {
        if (drive is null)
            return false;

        try
        {
            var eventTypeDatePath = ConstructPath(drive.MountPoint, systemId, eventWithFrame.EventId, eventWithFrame.Timestamp);

            if (Directory.Exists(eventTypeDatePath) == false)
                Directory.CreateDirectory(eventTypeDatePath);

            var framePath = Path.Combine(eventTypeDatePath, eventWithFrame.Id.ToString());

            // An existing file with the same frame id is overwritten.
            await File.WriteAllBytesAsync(framePath, eventWithFrame.Frame);

            return true;
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing or unwritable mount point, is logged and returned as
            // false so the caller can try another drive.
            _logger.LogError(ex, "Error writing event frame to drive (96F65124-0822-4C1F-92CE-CC444EE06D19)");
            return false;
        }
    }
}
