/*
 * Checks a basic-authentication username and password. It loads the user through IUserService and
 * compares the SHA-256 hash of the supplied password with the stored hash. A successful check
 * returns a ticket carrying a principal for the caller's scheme name.
 */
using LongTermDatabaseService.Models;
using Microsoft.AspNetCore.Authentication;
using Services.Common;
using Services.Common.Authorization;
using System.Security.Claims;

namespace LongTermDatabaseService.Services
{
    internal class AuthenticationService : global::Services.Common.Authorization.IAuthenticationService
    {
        private readonly IUserService _userService;

        public AuthenticationService(IUserService userService)
        {
            _userService = userService;
        }

        public async Task<AuthenticateResult> AuthenticateAsync(string authUsername, string authPassword, string schemeName)
        {
            UserModel user = await _userService.GetUserOrDefaultAsync(authUsername);
            string passwordHash = StringHasher.GetSha256Hash(authPassword);
            // An unknown user and a wrong password give the same failure message, so the response
            // does not reveal which of the two was wrong.
            if (user == null || passwordHash != user.PasswordHash)
            {
                return AuthenticateResult.Fail("The username or password is not correct.");
            }

            var authenticatedUser = new AuthenticatedUser("BasicAuthentication", true, authUsername);
            var claimsPrincipal = new ClaimsPrincipal(new ClaimsIdentity(authenticatedUser));
            return AuthenticateResult.Success(new AuthenticationTicket(claimsPrincipal, schemeName));
        }
    }
}
