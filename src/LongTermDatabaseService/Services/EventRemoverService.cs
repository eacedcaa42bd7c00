/*
 * Runs as a hosted background job. It waits until the next local midnight and then, about once a
 * day, removes old events followed by old event frames. A failed pass is logged and the loop goes
 * on to the next tick.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.EventFrame;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LongTermDatabaseService.Services;

/// <summary>
/// Provides periodic deletion of outdated events
/// </summary>
internal class EventRemoverService : BackgroundService
{
    private readonly ILogger<EventRemoverService> _logger;
    private readonly TimeSpan _deletionInterval = TimeSpan.FromDays(1);
    private readonly EventsRemover _eventsRemover;
    private readonly EventFramesRemover _eventFramesRemover;

    public EventRemoverService(ILogger<EventRemoverService> logger, EventsRemover eventsRemover, EventFramesRemover eventFramesRemover)
    {
        _logger = logger;
        _eventsRemover = eventsRemover;
        _eventFramesRemover = eventFramesRemover;
    }

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // This is the time left until the next local midnight; started at 18:30, the service waits
        // 5 h 30 min before the first pass.
        var timeBeforeStart = CalculateTimeBeforeStart();
        await Task.Delay(timeBeforeStart, cancellationToken);

        // The timer starts after the first pass is due, so later passes run 24 hours apart from
        // that moment. They are not re-aligned to midnight.
        using var timer = new PeriodicTimer(_deletionInterval);
        while (!cancellationToken.IsCancellationRequested)
        {
            _logger.LogDebug("Starting removing old events and frames (3C9BCA0E-8FF7-4162-B174-91F5750ADF45)");

            try
            {
                await _eventsRemover.RemoveEventsAsync();
                await _eventFramesRemover.RemoveEventFramesAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error removing old events (45808F88-2303-4516-BA30-A1BDA0831BED)");
            }

            // Cancellation during the wait ends the method by throwing from WaitForNextTickAsync,
            // rather than by the loop condition.
            await timer.WaitForNextTickAsync(cancellationToken);
        }
    }

    private TimeSpan CalculateTimeBeforeStart()
    {
        var currentDateTime = DateTime.Now;
        var timeOfDay = currentDateTime.TimeOfDay;
        var timeBeforeStart = TimeSpan.FromDays(1) - timeOfDay;
        return timeBeforeStart.Duration();
    }
}
