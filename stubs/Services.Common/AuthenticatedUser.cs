/*
 * Replacement of the shared Services.Common library (not served by any registry): the identity of
 * a user whose credentials were accepted.
 */
using System.Security.Principal;

namespace Services.Common;

public class AuthenticatedUser : IIdentity
{
    public AuthenticatedUser(string authenticationType, bool isAuthenticated, string name)
    {
        AuthenticationType = authenticationType;
        IsAuthenticated = isAuthenticated;
        Name = name;
    }

    public string AuthenticationType { get; }

    public bool IsAuthenticated { get; }

    public string Name { get; }
}
