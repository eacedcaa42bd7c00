using LongTermDatabaseService.Services.Migration;
using Microsoft.AspNetCore.Mvc;
using Security;

namespace gmY7Muds6nR6qpAKN1;

[Route("api/v1/migration")]
[ApiAccess]
[ApiController]
public class MigrationController : ControllerBase
{
    private readonly IMigrationService _migrationService;

    public MigrationController(IMigrationService migrationService)
    {
        _migrationService = migrationService;
    }

    [HttpPost("migrate")]
    public async Task<IActionResult> MigrateAsync()
    {
        var cancellationToken = HttpContext.RequestAborted;
        await _migrationService.MigrateDatabaseAsync(cancellationToken);
        return Ok();
    }

    [HttpGet("status")]
    public async Task<IActionResult> GetCurrentMigrationStatusAsync()
    {
        MigrationStatus migrationStatus = await _migrationService.GetMigrationStatusAsync();
        return Ok(migrationStatus);
    }
}
