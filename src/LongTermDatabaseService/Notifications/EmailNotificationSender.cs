/*
 * Sends a notification by email. It loads the system's notification settings, checks the server
 * and addresses, picks the language, builds the message and sends it over SMTP. Missing or
 * malformed settings and SMTP failures surface as EmailSettingsIncorrectException, while an empty
 * subject or body raises NotificationMessageIncorrectException.
 */
using System.Net;
using System.Net.Mail;
using LongTermDatabaseService.Models;
using LongTermDatabaseService.Services;
using Services.Common.Notifications;
using Services.Common.Notifications.Email;

namespace LongTermDatabaseService.Notifications;

/// <summary>
/// Sends notifications by email through the SMTP server of the system's notification settings,
/// in Russian when LanguageLocale is "ru", in English otherwise.
/// </summary>
internal class EmailNotificationSender : INotificationSender
{
    private readonly INotificationSettingsService _notificationSettingsService;

    public EmailNotificationSender(INotificationSettingsService notificationSettingsService)
    {
        _notificationSettingsService = notificationSettingsService;
    }

    public async Task SendNotificationAsync(Guid systemId, INotification notification)
    {
        var settings = await _notificationSettingsService.GetNotificationSettingsAsync(systemId);
        CheckSettings(settings);

        // Only a locale equal to "ru" in any case, such as "RU", selects Russian; "ru-RU", "en" or
        // null give English.
        bool inRussian = string.Equals(settings.LanguageLocale, "ru", StringComparison.OrdinalIgnoreCase);
        string subject = notification.GetSubject(inRussian);
        string body = notification.GetBody(inRussian);
        if (string.IsNullOrWhiteSpace(subject) || string.IsNullOrWhiteSpace(body))
        {
            throw new NotificationMessageIncorrectException("The notification has no subject or no text");
        }

        using var message = new MailMessage { Subject = subject, Body = body };
        using var client = new SmtpClient(settings.SmtpServerAddress, settings.SmtpServerPort);
        // Any other authorization type sends with neither credentials nor SSL.
        if (settings.SmtpAuthorizationType == SmtpAuthorizationType.Login)
        {
            // Credentials only go over an encrypted connection.
            client.EnableSsl = true;
            client.Credentials = new NetworkCredential(settings.SmtpUserName, settings.SmtpServerPassword);
        }

        try
        {
            // MailAddress and To.Add throw FormatException on a malformed address, and
            // SendMailAsync throws SmtpException; both become EmailSettingsIncorrectException with
            // the original exception inside, and any other exception passes through unchanged.
            message.From = new MailAddress(settings.AddressFrom);
            settings.AddressesTo.ForEach(address => message.To.Add(address));
            await client.SendMailAsync(message);
        }
        catch (Exception e) when (e is FormatException or SmtpException)
        {
            throw new EmailSettingsIncorrectException("The email could not be sent with the notification settings", e);
        }
    }

    /// <summary>
    /// Runs before any message is built; for example, a port of 0 or an empty AddressesTo list
    /// throws at this point.
    /// </summary>
    private static void CheckSettings(NotificationSettingsModel settings)
    {
        if (string.IsNullOrWhiteSpace(settings.SmtpServerAddress) || settings.SmtpServerPort <= 0)
            throw new EmailSettingsIncorrectException("The SMTP server address or port is not set");
        if (string.IsNullOrWhiteSpace(settings.AddressFrom) || settings.AddressesTo == null || settings.AddressesTo.Count == 0)
            throw new EmailSettingsIncorrectException("The sender or the recipients are not set");
    }
}
