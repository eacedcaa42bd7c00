/*
 * Saves a batch of events for a system and records when the newest one happened for its event
 * type. Before saving, and if enabled, it checks used drives against the configured free-space
 * threshold and raises a low-space notification. Save failures are logged and, if enabled, turn
 * into a synchronization-error notification instead of reaching the caller. The schedule's sync
 * period is passed to the notification service, which uses it to limit how often the same
 * notification goes out. Reads go straight to the repository.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;
using LongTermDatabaseService.Notifications;
using Microsoft.Extensions.Logging;
using Services.Common.Notifications;
using Services.Common.Notifications.Email;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LongTermDatabaseService.Services.Schedule;

namespace LongTermDatabaseService.Services;

internal class EventService : IEventService
{
    private readonly IEventRepository _eventRepository;
    private readonly ILogger<EventService> _logger;
    private readonly INotificationService _notificationService;
    private readonly IDrivesService _drivesService;
    private readonly IScheduleService _scheduleService;
    private readonly ILastSavedEventTimeService _lastSavedEventTimeService;
    private readonly INotificationSettingsService _notificationSettingsService;

    public EventService(
        IEventRepository eventRepository,
        ILogger<EventService> logger,
        INotificationService notificationService,
        IDrivesService drivesService,
        IScheduleService scheduleService,
        ILastSavedEventTimeService lastSavedEventTimeService,
        INotificationSettingsService notificationSettingsService
    )
    {
        _eventRepository = eventRepository;
        _logger = logger;
        _notificationService = notificationService;
        _drivesService = drivesService;
        _scheduleService = scheduleService;
        _lastSavedEventTimeService = lastSavedEventTimeService;
        _notificationSettingsService = notificationSettingsService;
    }
    
    /// <inheritdoc />
    public async Task AddEventsAsync(Guid systemId, Guid serverId, IEnumerable<EventModel> events)
    {
        // The settings and schedule are read outside the try block, so a failure in either one
        // reaches the caller, and no notification is sent for it.
        var emailSettings = await _notificationSettingsService.GetNotificationSettingsAsync(systemId);

        var shouldSendLowFreeSpaceError = emailSettings.LowDriveFreeSpaceErrorNotificationEnabled;
        var shouldSendSyncError = emailSettings.SynchronizationErrorNotificationEnabled; 

        var schedule = await _scheduleService.GetScheduleAsync(systemId);
        int synchronizationPeriod = schedule.SyncPeriodInHours;

        try
        {
            // The free-space check runs before saving; a notification that cannot be sent is only
            // logged, and the events are saved all the same.
            if (shouldSendLowFreeSpaceError)
            {
                int driveFreeSpaceCriticalPercentage = emailSettings.DriveFreeSpacePercentage;
                try
                {
                    // Only the two notification exceptions are handled here. Any other failure in
                    // the free-space check jumps to the outer catch, which skips saving the events
                    // and may send a synchronization-error notification.
                    await NotifyAboutLowFreeSpaceIfNeededAsync(systemId, driveFreeSpaceCriticalPercentage, synchronizationPeriod);
                }
                catch (NotificationMessageIncorrectException e)
                {
                    _logger.LogError(e, "Error sending notification (FC0AADF3-F874-4F0B-A1A1-A656903C1C18)");
                }
                catch (EmailSettingsIncorrectException e)
                {
                    _logger.LogError(e, "Error sending notification (05C0B2AA-EF18-4A35-BA15-540E8108B067)");
                }
            }

            await _eventRepository.AddRangeAsync(systemId, events);

            // The newest event by timestamp becomes the last saved time for its event type; an
            // empty batch leaves the stored times as they are.
            events = events.OrderBy(ev => ev.Timestamp).ToList();
            if (!events.Any())
            {
                return;
            }

            // Only one last-saved time is written per batch, for the event type of the newest
            // event. OrderBy is stable, so among events with equal timestamps the one that came
            // later in the input is chosen.
            var lastEvent = events.Last();
            var lastSavedEventTime = new LastSavedEventTimeModel()
            {
                EventTime = lastEvent.Timestamp,
                EventTypeId = lastEvent.EventId,
                ServerId = serverId,
                SystemId = systemId,
            };
            await _lastSavedEventTimeService.AddOrUpdateLastSavedEventTimeAsync(lastSavedEventTime);
        }
        catch (Exception e)
        {
            // All save and last-time failures end here and are not rethrown, so the caller cannot
            // tell whether the batch was stored.
            _logger.LogError(e, "Event saving error BA24B976-2EB7-4E64-8914-C416ED4872B5");

            if (shouldSendSyncError)
            {
                var notification = new SynchronizationErrorNotification();
                await _notificationService.HandleNotificationAsync(systemId, notification, synchronizationPeriod);
            }
        }
    }

    /// <inheritdoc />
    public async Task<IEnumerable<EventModel>> GetEventsAsync(Guid systemId, EventSearchParams searchParams)
    {
        return await _eventRepository.GetAsync(systemId, searchParams);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<EventModel>> GetEventsAsync(Guid systemId)
    {
        return await _eventRepository.GetAsync(systemId);
    }

    /// <summary>
    /// Reading used drives also stores any newly detected drives, through
    /// DrivesService.GetDrivesAsync.
    /// </summary>
    private async Task NotifyAboutLowFreeSpaceIfNeededAsync(Guid systemId, int driveFreeSpaceCriticalPercentage, int synchronizationPeriod)
    {
        var usedDrives = await _drivesService.GetUsedDrivesAsync(systemId);
        var lowFreeSpaceDrives = new List<string>();
        foreach (var drive in usedDrives)
        {
            // Integer division truncates: 149 GB free of 1000 GB gives 14. With a threshold of 15,
            // that drive is reported as low.
            long freeSpacePercentage = 100 * drive.FreeSpace / drive.TotalSpace;
            if (freeSpacePercentage < driveFreeSpaceCriticalPercentage)
                lowFreeSpaceDrives.Add(drive.MountPoint);
        }
        if (lowFreeSpaceDrives.Any())
        {
            var lowDriveFreeSpaceNotification = new LowDriveFreeSpaceNotification(driveFreeSpaceCriticalPercentage, lowFreeSpaceDrives);
            await _notificationService.HandleNotificationAsync(systemId, lowDriveFreeSpaceNotification, synchronizationPeriod);
        }
    }
}
