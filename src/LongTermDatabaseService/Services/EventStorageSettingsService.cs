/*
 * Stores per-event-type storage settings for a system, updating an existing entry or adding a new
 * one. All changes are persisted with a single save at the end. It also reads a system's enabled
 * settings, or every system's settings grouped by system id.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services;

using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;

internal class EventStorageSettingsService : IEventStorageSettingsService
{
    private readonly IEventStorageSettingsRepository _eventStorageSettingsRepository;

    public EventStorageSettingsService(IEventStorageSettingsRepository eventStorageSettingsRepository)
    {
        _eventStorageSettingsRepository = eventStorageSettingsRepository;
    }

    public async Task AddOrUpdateSettingsAsync(Guid systemId, IEnumerable<EventStorageSettingsModel> storageSettings)
    {
        foreach (var settings in storageSettings)
        {
            // An entry is matched by system and event id. Its event and frame storage fields are
            // overwritten, and its identity fields stay the same.
            var eventStorageSettings = await _eventStorageSettingsRepository.GetOrDefaultAsync(systemId, settings.EventId);
            if (eventStorageSettings != null)
            {
                eventStorageSettings.ShouldSaveEvent = settings.ShouldSaveEvent;
                eventStorageSettings.EventDurationPreset = settings.EventDurationPreset;
                eventStorageSettings.EventStorageTime = settings.EventStorageTime;
                eventStorageSettings.ShouldSaveFrame = settings.ShouldSaveFrame;
                eventStorageSettings.FrameDurationPreset = settings.FrameDurationPreset;
                eventStorageSettings.FrameStorageTime = settings.FrameStorageTime;
                _eventStorageSettingsRepository.Update(eventStorageSettings);
            }
            else
            {
                // The system id is written onto the caller's object before it is added.
                settings.SystemId = systemId;
                await _eventStorageSettingsRepository.AddAsync(settings);
            }
        }
        // Update and AddAsync only stage changes; nothing is persisted until this call.
        await _eventStorageSettingsRepository.SaveAsync();
    }

    public async Task<IEnumerable<EventStorageSettingsModel>> GetEnabledSettingsAsync(Guid systemId)
    {
        var settings = await _eventStorageSettingsRepository.GetAsync(systemId);
        // Entries with ShouldSaveEvent false are dropped; the frame settings play no part in the
        // filter.
        return settings.Where(setting => setting.ShouldSaveEvent);
    }

    public async Task<IDictionary<Guid, List<EventStorageSettingsModel>>> GetAllSettingsAsync()
    {
        return await _eventStorageSettingsRepository.GetAsync();
    }
}
