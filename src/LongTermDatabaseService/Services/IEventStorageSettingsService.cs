/*
 * Stores a system's event storage settings, and returns either the enabled settings of one system
 * or all settings grouped by system id.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services;

public interface IEventStorageSettingsService
{
    Task AddOrUpdateSettingsAsync(Guid systemId, IEnumerable<EventStorageSettingsModel> storageSettings);
    Task<IEnumerable<EventStorageSettingsModel>> GetEnabledSettingsAsync(Guid systemId);
    Task<IDictionary<Guid, List<EventStorageSettingsModel>>> GetAllSettingsAsync();
}
