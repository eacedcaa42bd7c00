/*
 * Replacement of the shared Services.Common library (not served by any registry): how email is
 * sent, and the error for settings it cannot be sent with.
 */
namespace Services.Common.Notifications.Email;

public enum SmtpAuthorizationType
{
    /// <summary>
    /// The SMTP server is used without logging in.
    /// </summary>
    None,

    /// <summary>
    /// The SMTP server is logged in to with the user name and password.
    /// </summary>
    Login,
}

public class EmailSettingsIncorrectException : Exception
{
    public EmailSettingsIncorrectException(string message, Exception innerException = null) : base(message, innerException)
    {
    }
}
