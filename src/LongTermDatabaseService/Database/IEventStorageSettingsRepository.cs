/*
 * Reads and writes event storage settings: all of one system, every system's grouped by system id,
 * or one system and event pair; AddAsync and Update come with a separate SaveAsync.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Репозиторий настроек сохранения событий ДБ
    /// </summary>
    internal interface IEventStorageSettingsRepository
    {
        Task<IEnumerable<EventStorageSettingsModel>> GetAsync(Guid systemId);
        Task<IDictionary<Guid, List<EventStorageSettingsModel>>> GetAsync();
        Task<EventStorageSettingsModel> GetOrDefaultAsync(Guid systemId, Guid eventId);
        Task AddAsync(EventStorageSettingsModel eventStorageSettings);
        void Update(EventStorageSettingsModel eventStorageSettings);
        Task SaveAsync();
    }
}
