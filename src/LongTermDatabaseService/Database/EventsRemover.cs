/*
 * Deletes expired events as a periodic cleanup. For each system, every storage setting gives an
 * event type and a retention length. The cutoff is today's UTC midnight minus the preset's period
 * multiplied by the storage time, and events of that type older than the cutoff are removed from
 * every database of the system.
 */
using LongTermDatabaseService.Services;
using Services.Common.DateTimeTools;

namespace LongTermDatabaseService.Database
{
    internal class EventsRemover
    {
        private readonly IEventStorageSettingsService _eventStorageSettingsService;
        private readonly IEventRepository _eventRepository;

        public EventsRemover( IEventStorageSettingsService eventStorageSettingsService,
                              IEventRepository eventRepository ) {
            _eventStorageSettingsService = eventStorageSettingsService;
            _eventRepository = eventRepository;
        }

        public async Task RemoveEventsAsync() {
            var allEventStorageSettings = await _eventStorageSettingsService.GetAllSettingsAsync();

            foreach ( var ( systemId, eventStorageSettings ) in allEventStorageSettings ) {
                await RemoveEventsAsync( systemId, eventStorageSettings );
            }
        }

        private async Task RemoveEventsAsync( Guid systemId,
                                              IEnumerable<Models.EventStorageSettingsModel> eventStorageSettings )
        {
            foreach ( var settingsModel in eventStorageSettings ) {
                // The time is cut to the date, so the cutoff always falls on a UTC midnight no
                // matter when the cleanup runs.
                var currentTime = DateTime.UtcNow.Date;
                var settingsDuration = settingsModel.EventDurationPreset.GetTimePeriod() * settingsModel.EventStorageTime;
                // Example: a preset period of one day with EventStorageTime 30, run on any time of
                // a day, deletes events earlier than midnight UTC thirty days before.
                var deleteToTime = currentTime.Add( settingsDuration.Negate() );

                await _eventRepository.DeleteAsync( systemId,
                                                    settingsModel.EventId,
                                                    deleteToTime );
            }
        }
    }
}
