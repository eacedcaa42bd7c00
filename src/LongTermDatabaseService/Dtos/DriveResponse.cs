/*
 * Drive data returned to clients: its id, role and mount point.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Dtos;

[Serializable]
public class DriveResponse
{
    public Guid Id { get; init; }

    public DriveRole DriveRole { get; init; }

    public string MountPoint { get; init; }
}
