/*
 * Holds the file name of the archive drive configuration XML as a shared constant.
 */
namespace LongTermDatabaseService
{
    internal class SysPaths
    {
        public const string ArchiveLogicDriveConfigFileName = "ArchiveLogicDrive.xml";
    }
}
