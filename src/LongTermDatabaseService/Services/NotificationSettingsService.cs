/*
 * Reads and stores a system's email notification settings. When nothing is stored, it returns a
 * default with SMTP and recipients left empty; these defaults are not saved. An update copies the
 * given fields onto the stored record, or adds the new model for the system, and then saves.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;
using Services.Common.Notifications.Email;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LongTermDatabaseService.Services;

internal class NotificationSettingsService : INotificationSettingsService
{
    private readonly INotificationSettingsRepository _notificationSettingsRepository;
    
    public NotificationSettingsService(INotificationSettingsRepository notificationSettingsRepository)
    {
        _notificationSettingsRepository = notificationSettingsRepository;
    }

    public async Task<NotificationSettingsModel> GetNotificationSettingsAsync(Guid systemId)
    {
        var notificationSettings = await _notificationSettingsRepository.GetOrDefaultAsync(systemId);

        // The default is built fresh on each call. Its notification flags and free-space
        // percentage take the model's own initial values.
        return notificationSettings ?? GetDefaultNotificationSettings();
    }

    public async Task AddOrUpdateNotificationSettingsAsync(Guid systemId, NotificationSettingsModel newNotificationSettings)
    {
        var oldNotificationSettings = await _notificationSettingsRepository.GetOrDefaultAsync(systemId);

        // Every listed field is overwritten, including credentials and the refresh token, so the
        // caller must send the full settings. Empty values replace stored ones.
        if (oldNotificationSettings != null)
        {
            oldNotificationSettings.AddressesTo = newNotificationSettings.AddressesTo;
            oldNotificationSettings.AddressFrom = newNotificationSettings.AddressFrom;
            oldNotificationSettings.RefreshToken = newNotificationSettings.RefreshToken;
            oldNotificationSettings.SmtpAuthorizationType = newNotificationSettings.SmtpAuthorizationType;
            oldNotificationSettings.LanguageLocale = newNotificationSettings.LanguageLocale;
            oldNotificationSettings.SmtpServerAddress = newNotificationSettings.SmtpServerAddress;
            oldNotificationSettings.SmtpServerPort = newNotificationSettings.SmtpServerPort;
            oldNotificationSettings.SmtpUserName = newNotificationSettings.SmtpUserName;
            oldNotificationSettings.SmtpServerPassword = newNotificationSettings.SmtpServerPassword;
            oldNotificationSettings.SynchronizationErrorNotificationEnabled = newNotificationSettings.SynchronizationErrorNotificationEnabled;
            oldNotificationSettings.LowDriveFreeSpaceErrorNotificationEnabled = newNotificationSettings.LowDriveFreeSpaceErrorNotificationEnabled;
            oldNotificationSettings.DriveFreeSpacePercentage = newNotificationSettings.DriveFreeSpacePercentage;
            
            _notificationSettingsRepository.Update(oldNotificationSettings);
        }
        else
        {
            // The system id is set on the caller's object before it is added.
            newNotificationSettings.SystemId = systemId;
            await _notificationSettingsRepository.AddAsync(newNotificationSettings);
        }
        // Update and AddAsync only stage the change; this call persists it.
        await _notificationSettingsRepository.SaveAsync();
    }

    private NotificationSettingsModel GetDefaultNotificationSettings()
    {
        // Port 0 and the None authorization type mark that no SMTP server has been set up yet.
        return new()
        {
            SmtpAuthorizationType = SmtpAuthorizationType.None,
            SmtpServerAddress = string.Empty,
            SmtpUserName = string.Empty,
            SmtpServerPassword = string.Empty,
            SmtpServerPort = 0,
            AddressesTo = new List<string>(),
            AddressFrom = string.Empty,
            LanguageLocale = string.Empty,
            RefreshToken = string.Empty,
        };
    }
}
