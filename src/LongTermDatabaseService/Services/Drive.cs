/*
 * Plain data holder for a drive: its system id, its role, its mount point, and its total, free and
 * percent-free space.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services
{
    public class Drive
    {
        public Guid SystemId { get; set; }
        public DriveRole DriveRole { get; set; }
        public string MountPoint { get; set; }
        public long TotalSpace { get; set; }
        public long FreeSpace { get; set; }
        public float FreeSpaceInPercents { get; set; }
    }
}
