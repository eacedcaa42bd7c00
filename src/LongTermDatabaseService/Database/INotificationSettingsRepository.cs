/*
 * Notification settings, at most one looked up per system; AddAsync and Update sit beside a
 * separate SaveAsync.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    internal interface INotificationSettingsRepository
    {
        Task<NotificationSettingsModel> GetOrDefaultAsync(Guid systemId);
        void Update(NotificationSettingsModel notificationSettings);
        Task AddAsync(NotificationSettingsModel notificationSettings);
        Task SaveAsync();
    }
}
