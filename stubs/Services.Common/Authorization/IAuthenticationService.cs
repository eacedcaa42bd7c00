/*
 * Replacement of the shared Services.Common library (not served by any registry): checks a user
 * name and password for the Basic authentication handler.
 */
using Microsoft.AspNetCore.Authentication;

namespace Services.Common.Authorization;

public interface IAuthenticationService
{
    Task<AuthenticateResult> AuthenticateAsync(string user, string password, string schemeName);
}
