using Security;
using LongTermDatabaseService.Dtos;
using Microsoft.AspNetCore.Mvc;

namespace gmY7Muds6nR6qpAKN1
{
    [ApiAccess]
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
            await _userService.ChangePasswordAsync(User.Identity?.Name, request.NewPassword);
            return Ok();
        }
    }
}
