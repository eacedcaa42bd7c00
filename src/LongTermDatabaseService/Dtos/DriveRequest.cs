/*
 * Request body that gives a drive, found by id, a role; validation rejects values not defined in
 * DriveRole.
 */
using System.ComponentModel.DataAnnotations;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Dtos;

[Serializable]
public class DriveRequest
{
    [Required]
    public Guid Id { get; init; }

    [Required]
    [EnumDataType(typeof(DriveRole))]
    public DriveRole DriveRole { get; init; }
}
