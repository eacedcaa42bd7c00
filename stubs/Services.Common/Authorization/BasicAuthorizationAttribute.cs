/*
 * Replacement of the shared Services.Common library (not served by any registry): puts a
 * controller or action behind the "BasicAuthentication" policy.
 */
using Microsoft.AspNetCore.Authorization;

namespace Services.Common.Authorization;

public class BasicAuthorizationAttribute : AuthorizeAttribute
{
    public BasicAuthorizationAttribute() : base("BasicAuthentication")
    {
    }
}
