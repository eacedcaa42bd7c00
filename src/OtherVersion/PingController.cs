/*
 * Answers two ping routes with the service name, one open and one under basic authorization, so
 * reachability and credentials can be checked separately.
 */
using Microsoft.AspNetCore.Mvc;
using Services.Common.Authorization;

namespace OtherVersion;

[ApiController]
[Route("api/v1")]
public class PingController : ControllerBase
{
    private const string ServiceName = "LongTermDatabase";

    [HttpGet("ping")]
    public IActionResult Ping()
    {
        return Ok(ServiceName);
    }

    [HttpGet("ping-with-auth")]
    [BasicAuthorization]
    public IActionResult PingWithAuth()
    {
        return Ok(ServiceName);
    }
}
