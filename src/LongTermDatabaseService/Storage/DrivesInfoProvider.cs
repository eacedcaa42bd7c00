/*
 * Lists drives that can hold data and reports their total and free space by mount point. On
 * Windows it takes every drive the runtime reports. On other systems it runs findmnt -P and keeps
 * mounts that have a non-loop /dev/ source and an allowed file system, excluding the root and
 * /boot mounts and drives with zero size. On either system only ready fixed or network drives are
 * returned. The size lookups enumerate the drives again on every call.
 */
using System.Text.RegularExpressions;
using Services.Common.Utils;

namespace LongTermDatabaseService.Storage
{
    internal class DrivesInfoProvider : IDrivesInfoProvider
    {
        /// <summary>
        /// 2 * 60 * 1000 = 120000, the timeout passed when launching findmnt.
        /// </summary>
        private const int WaitTimeout = 2 * 60 * 1000;
        private readonly IProcessService _processService;
        /// <summary>
        /// These values are compared with DriveInfo.Name, which on Linux is the mount path.
        /// </summary>
        private readonly List<string> _forbiddenMountPoints = new() { "/", "/boot" };
        private readonly List<string> _allowedFileSystems = new()
        {
            "ext2", "ext3", "ext4", "btrfs", "reiserfs", "ntfs", "fuseblk"
        };

        /// <summary>
        /// Matches one findmnt -P line of KEY="value" pairs in the order TARGET, SOURCE, FSTYPE.
        /// For example, TARGET="/data" SOURCE="/dev/sdb1" FSTYPE="ext4" captures /data, /dev/sdb1
        /// and ext4. A line whose source does not start with /dev/ does not match.
        /// </summary>
        private readonly Regex _driveEndpointRegex = new(
            "TARGET=\"(?<TARGET>.*?)\".*SOURCE=\"(?<SOURCE>/dev/.*?)\".*FSTYPE=\"(?<FSTYPE>.*?)\"",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public DrivesInfoProvider(IProcessService processService)
        {
            _processService = processService;
        }

        /// <summary>
        /// The method is an iterator, so the drives are enumerated only when the caller iterates,
        /// and on Linux findmnt runs again on each enumeration.
        /// </summary>
        public IEnumerable<DriveInfo> GetAvailableDrives()
        {
            IEnumerable<DriveInfo> allDrives = Enumerable.Empty<DriveInfo>();
            if (OperatingSystem.IsWindows())
            {
                allDrives = DriveInfo.GetDrives();
            }
            else
            {
                allDrives = GetDrivesForLinux();
            }

            foreach (var drive in allDrives)
            {
                if (!drive.IsReady) continue;
                if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Network)
                    yield return drive;
            }
        }

        public long GetDriveTotalSpace(string mountPoint)
        {
            var drives = GetAvailableDrives();
            var ourDrive = drives.FirstOrDefault(drive => drive.RootDirectory.FullName.Equals(mountPoint));
            // The match is an exact, case-sensitive string comparison with the drive's root path.
            // When no drive matches, the method returns 100 instead of throwing.
            if (ourDrive == null) return 100;
            return ourDrive.TotalSize;
        }

        public long GetDriveFreeSpace(string mountPoint)
        {
            var drives = GetAvailableDrives();
            var ourDrive = drives.FirstOrDefault(drive => drive.RootDirectory.FullName.Equals(mountPoint));
            if (ourDrive == null) return 100;
            // TotalFreeSpace counts all free space on the drive, not only the space available to
            // the current user.
            return ourDrive.TotalFreeSpace;
        }

        private IEnumerable<DriveInfo> GetDrivesForLinux()
        {
            var drives = DriveInfo.GetDrives();
            var driveEndpoints = ReadRawDrivesInfo();

            var suitableDrives = GetSuitableDrives(driveEndpoints);

            var drivesList = new List<DriveInfo>();
            foreach (var drive in drives)
            {
                // A drive must pass three filters in order: it must not be a forbidden mount, it
                // must be listed as suitable by findmnt, and it must report a size greater than
                // zero.
                bool isForbidden = _forbiddenMountPoints.Contains(drive.Name);
                if (isForbidden) continue;
                bool isSuitable = suitableDrives.Contains(drive.Name);
                if (!isSuitable) continue;
                if (drive.TotalSize > 0)
                    drivesList.Add(drive);
            }

            return drivesList;
        }

        private IEnumerable<string> ReadRawDrivesInfo()
        {
            _processService.LaunchProcessSilently("findmnt", "-P", WaitTimeout, out var output);
            // The output is split on the platform newline and empty lines are dropped, which
            // leaves one findmnt record per entry.
            string[] driveEndpoints = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            return driveEndpoints;
        }

        private List<string> GetSuitableDrives(IEnumerable<string> rawDrivesInfos)
        {
            var suitableDrives = new List<string>();
            foreach (var rawDriveInfo in rawDrivesInfos)
            {
                var match = _driveEndpointRegex.Match(rawDriveInfo);
                if (!match.Success) continue;
                string source = match.Groups["SOURCE"].Value;
                // Any source containing "loop" is skipped, for example /dev/loop0.
                if (source.Contains("loop")) continue;
                string fsType = match.Groups["FSTYPE"].Value;
                // The file system type must exactly match an entry in the list, including letter
                // case.
                bool isAllowedFileSystem = _allowedFileSystems.Contains(fsType);
                if (!isAllowedFileSystem) continue;
                string driveEndpoint = match.Groups["TARGET"].Value;
                suitableDrives.Add(driveEndpoint);
            }

            return suitableDrives;
        }
    }
}
