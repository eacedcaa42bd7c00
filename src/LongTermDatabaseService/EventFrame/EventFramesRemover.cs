/*
 * Applies frame retention by turning each system's stored event settings into a cutoff date, then
 * having frame storage delete older date folders one event after another.
 */
using LongTermDatabaseService.Models;
using LongTermDatabaseService.Services;
using Services.Common.DateTimeTools;

namespace LongTermDatabaseService.EventFrame;

class EventFramesRemover
{
    private readonly IEventStorageSettingsService _eventStorageSettingsService;
    private readonly IEventFrameStorage _eventFrameStorage;

    public EventFramesRemover(
        IEventStorageSettingsService eventStorageSettingsService,
        IEventFrameStorage eventFrameStorage)
    {
        _eventStorageSettingsService = eventStorageSettingsService;
        _eventFrameStorage = eventFrameStorage;
    }

    public async Task RemoveEventFramesAsync()
    {
        var allSettings = await _eventStorageSettingsService.GetAllSettingsAsync();

        foreach (var (systemId, eventStorageSettings) in allSettings)
            await RemoveEventFramesAsync(systemId, eventStorageSettings);
    }

    private async Task RemoveEventFramesAsync(
        Guid systemId,
        IEnumerable<EventStorageSettingsModel> eventStorageSettings)
    {
        foreach (var settings in eventStorageSettings)
        {
            // Counting from midnight of today's UTC date keeps the cutoff the same for every run
            // on a given day.
            var currentTime = DateTime.SpecifyKind(DateTime.UtcNow.Date, DateTimeKind.Unspecified);
            // If the preset's period is one day and FrameStorageTime is 30, deleteToTime falls 30
            // days before that midnight; a count of zero deletes everything dated before today.
            var storageTime = settings.FrameDurationPreset.GetTimePeriod() * settings.FrameStorageTime;
            var deleteToTime = currentTime.Add(-storageTime);

            await _eventFrameStorage.DeleteAsync(systemId, settings.EventId, deleteToTime);
        }
    }
}
