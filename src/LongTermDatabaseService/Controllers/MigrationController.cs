/*
 * Exposes two HTTP endpoints under basic authorization over an injected migration service: a POST
 * that runs the database migration and a GET that reports the current migration status.
 */
using LongTermDatabaseService.Services.Migration;
using Microsoft.AspNetCore.Mvc;
using Services.Common.Authorization;

namespace LongTermDatabaseService.Controllers;

[Route("api/v1/migration")]
[BasicAuthorization]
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
        // The request's abort token is handed to the service so it can observe a client
        // disconnect; the empty 200 is sent only after the migration call completes.
        var cancellationToken = HttpContext.RequestAborted;
        await _migrationService.MigrateDatabaseAsync(cancellationToken);
        return Ok();
    }

    [HttpGet("status")]
    public async Task<IActionResult> GetCurrentMigrationStatusAsync()
    {
        // Unlike the migrate call, the status query is given no cancellation token.
        MigrationStatus migrationStatus = await _migrationService.GetMigrationStatusAsync();
        return Ok(migrationStatus);
    }
}
