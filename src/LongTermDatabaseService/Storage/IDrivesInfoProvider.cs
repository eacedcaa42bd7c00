/*
 * Lists the drives available for storage and gives each drive's total and free space by mount
 * point.
 */
namespace LongTermDatabaseService.Storage
{
    internal interface IDrivesInfoProvider
    {
        IEnumerable<DriveInfo> GetAvailableDrives();
        long GetDriveTotalSpace(string mountPoint);
        long GetDriveFreeSpace(string mountPoint);
    }
}
