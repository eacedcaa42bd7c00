/*
 * Replacement of the shared Services.Common library (not served by any registry): a notification
 * whose message cannot be sent as it is.
 */
namespace Services.Common.Notifications;

public class NotificationMessageIncorrectException : Exception
{
    public NotificationMessageIncorrectException(string message) : base(message)
    {
    }
}
