/*
 * Answers a liveness probe with the service name, once openly and once behind basic authorization,
 * so a caller can also check its credentials.
 */
using Microsoft.AspNetCore.Mvc;
using Services.Common.Authorization;

namespace LongTermDatabaseService.Controllers
{
    [ApiController]
    [Route( "api/v1" )]
    public class PingController : ControllerBase
    {
        private const string ServiceName = "LongTermDatabase";

        [HttpGet( "ping" )]
        public IActionResult Ping() {
            return Ok( ServiceName );
        }

        [HttpGet( "ping-with-auth" )]
        [BasicAuthorization]
        public IActionResult PingWithAuth() {
            return Ok( ServiceName );
        }
    }
}
