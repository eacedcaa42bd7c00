/*
 * Exposes a single PUT endpoint at api/v1/change-password that sets a new password for the caller,
 * whose identity name is passed to IUserService.
 */
using Services.Common.Authorization;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Services;
using Microsoft.AspNetCore.Mvc;

namespace LongTermDatabaseService.Controllers
{
    [BasicAuthorization]
    [ApiController]
    [Route("api/v1")]
    public class UserController : ControllerBase
    {
        private readonly IUserService _userService;

        public UserController(IUserService userService)
        {
            _userService = userService;
        }

        [HttpPut("change-password")]
        public async Task<IActionResult> ChangePassword([FromBody] ChangePasswordRequest request)
        {
            // The target user comes only from the authenticated identity's name, which is null if
            // there is no identity, and only the new password from the request body is forwarded.
            await _userService.ChangePasswordAsync(User.Identity?.Name, request.NewPassword);
            return Ok();
        }
    }
}
