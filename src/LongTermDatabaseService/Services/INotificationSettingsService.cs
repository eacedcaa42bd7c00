/*
 * Reads and writes the notification settings of one system, looked up by that system's id.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services;

public interface INotificationSettingsService
{
    Task<NotificationSettingsModel> GetNotificationSettingsAsync(Guid systemId);
    Task AddOrUpdateNotificationSettingsAsync(Guid systemId, NotificationSettingsModel newNotificationSettings);
}
