/*
 * Reads and changes the notification settings of a system, one record per system ID. Update and
 * AddAsync only stage changes, so the caller must call SaveAsync to persist them.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace LongTermDatabaseService.Database
{
    internal class NotificationSettingsRepository : INotificationSettingsRepository
    {
        private readonly ApplicationDbContext _appContext;

        public NotificationSettingsRepository( ApplicationDbContext appContext ) {
            _appContext = appContext;
        }

        public async Task<NotificationSettingsModel?> GetOrDefaultAsync( Guid systemId ) {
            // Returns null when the system has no settings yet. A caller can use that to choose
            // between AddAsync and Update.
            return await _appContext.NotificationSettings
                .FirstOrDefaultAsync( s => s.SystemId.Equals( systemId ) );
        }

        public void Update( NotificationSettingsModel notificationSettings ) {
            _appContext.NotificationSettings.Update( notificationSettings );
        }

        public async Task AddAsync( NotificationSettingsModel notificationSettings ) {
            await _appContext.NotificationSettings.AddAsync( notificationSettings );
        }

        public async Task SaveAsync() {
            await _appContext.SaveChangesAsync();
        }
    }
}
