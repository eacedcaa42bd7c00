/*
 * Reads event storage settings rows and stages changes to them. Reads query at once. AddAsync and
 * Update only mark entities in the shared context, and nothing is written until SaveAsync. A
 * caller can therefore stage several additions and updates and commit them together in one
 * SaveChanges call.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Репозиторий настроек сохранения событий ДБ
    /// </summary>
    internal class EventStorageSettingsRepository : IEventStorageSettingsRepository
    {
        private readonly ApplicationDbContext _appContext;

        /// <inheritdoc cref="EventStorageSettingsRepository"/>
        public EventStorageSettingsRepository(ApplicationDbContext appContext)
        {
            _appContext = appContext;
        }

        /// <inheritdoc cref="IEventStorageSettingsRepository.GetAsync(Guid)"/>
        public async Task<IEnumerable<EventStorageSettingsModel>> GetAsync(Guid systemId) => await _appContext.EventStorageSettings.Where(setting => setting.SystemId.Equals(systemId)).ToListAsync();
        
        /// <inheritdoc cref="IEventStorageSettingsRepository.GetAsync()"/>
        public async Task<IDictionary<Guid, List<EventStorageSettingsModel>>> GetAsync()
        {
            // Loads the rows of every system into memory, so the grouping below runs on the
            // client, not in SQL. Not tracked: the daily removal reads them through a context that
            // lives as long as the service, and must see the settings stored since.
            var eventStorageSettings = await _appContext.EventStorageSettings.AsNoTracking().ToListAsync();
            // Rows for systems A, A and B give {A: two rows, B: one row}. A system with no rows
            // gets no key, so lookups need TryGetValue, and an empty table yields an empty
            // dictionary.
            return eventStorageSettings.GroupBy(eventStorageSetting => eventStorageSetting.SystemId).ToDictionary(group => group.Key, group => group.ToList());
        }

        /// <inheritdoc cref="IEventStorageSettingsRepository.GetOrDefaultAsync"/>
        public async Task<EventStorageSettingsModel> GetOrDefaultAsync(Guid systemId, Guid eventId) => await _appContext.EventStorageSettings.FirstOrDefaultAsync(s => s.SystemId.Equals(systemId) && s.EventId.Equals(eventId));

        /// <inheritdoc cref="IEventStorageSettingsRepository.AddAsync"/>
        public async Task AddAsync(EventStorageSettingsModel eventStorageSettings) => await _appContext.EventStorageSettings.AddAsync(eventStorageSettings);

        /// <inheritdoc cref="IEventStorageSettingsRepository.Update"/>
        public void Update(EventStorageSettingsModel eventStorageSettings) => _appContext.EventStorageSettings.Update(eventStorageSettings);

        /// <inheritdoc cref="IEventStorageSettingsRepository.SaveAsync"/>
        public async Task SaveAsync() => await _appContext.SaveChangesAsync();
    }
}
