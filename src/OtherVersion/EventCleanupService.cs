/*
 * Removes old events and frames once a day, starting at the next local midnight and then on a
 * one-day timer until the host stops.
 */
namespace OtherVersion;

internal class EventCleanupService(
    ILogger<EventCleanupService> logger,
    IOldEventRemover eventService,
    IOldFrameRemover frameService) :
    BackgroundService
{
    private readonly TimeSpan _interval = TimeSpan.FromDays(1);

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        // Example: if the service starts at 22:00 local time, the first run waits two hours.
        TimeSpan delay = GetTimeToDelay();
        await Task.Delay(delay, ct);

        using PeriodicTimer timer = new(_interval);
        while (!ct.IsCancellationRequested)
        {
            logger.LogDebug("Starting removing old events and frames {@guid}",
                "3C9BCA0E-8FF7-4162-B174-91F5750ADF45");

            try
            {
                // Both removals share one try block, so a failure in event removal skips frame
                // removal until the next day; the error is logged and the loop carries on.
                await eventService.RemoveOldEventsAsync();
                await frameService.RemoveOldFramesAsync();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error removing old events {@guid}",
                    "45808F88-2303-4516-BA30-A1BDA0831BED");
            }

            await timer.WaitForNextTickAsync(ct);
        }
    }

    private TimeSpan GetTimeToDelay()
    {
        var now = DateTime.Now;
        var todayTime = now.TimeOfDay;
        var timeToDelay = TimeSpan.FromDays(1) - todayTime;
        return timeToDelay.Duration();
    }
}
