/*
 * Tests the removal, notification and event saving rules on their own, without the running service
 * or a database. One Recorder object plays every service the rule under test needs: it returns
 * canned settings, drives and a schedule, and it records the deletions and notifications asked of
 * it, so each test checks those lists. Only the frame storage test touches the file system, in a
 * temporary folder that it deletes afterwards.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.EventFrame;
using LongTermDatabaseService.Models;
using LongTermDatabaseService.Notifications;
using LongTermDatabaseService.Services;
using LongTermDatabaseService.Services.Schedule;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Services.Common.DateTimeTools;

namespace LongTermDatabaseService.Tests;

public class RemovalAndNotificationRulesTests
{
    /// <summary>
    /// Stands in for the services around the rule under test and records what it is asked to do.
    /// </summary>
    internal class Recorder : IEventStorageSettingsService, IEventRepository, IEventFrameStorage, INotificationSender,
        INotificationService, IScheduleService, ILastSavedEventTimeService, INotificationSettingsService, IDrivesService
    {
        /// <summary>
        /// Each DeleteAsync call from either remover, in call order, with the cutoff it was given.
        /// </summary>
        public readonly List<(Guid SystemId, Guid EventTypeId, DateTime DeleteToTime)> Deletions = new();
        /// <summary>
        /// Notifications from both sending paths, whichever interface was called.
        /// </summary>
        public readonly List<INotification> Notifications = new();
        /// <summary>
        /// Storage settings per system, handed to the removers by GetAllSettingsAsync.
        /// </summary>
        public Dictionary<Guid, List<EventStorageSettingsModel>> Settings = new();
        public NotificationSettingsModel NotificationSettings = new();
        public List<Drive> Drives = new();
        /// <summary>
        /// When set, AddRangeAsync throws it, so the saving failure path runs.
        /// </summary>
        public Exception SavingError;

        public Task<IDictionary<Guid, List<EventStorageSettingsModel>>> GetAllSettingsAsync() =>
            Task.FromResult<IDictionary<Guid, List<EventStorageSettingsModel>>>(Settings);
        public Task DeleteAsync(Guid systemId, Guid eventId, DateTime deleteToTime)
        {
            Deletions.Add((systemId, eventId, deleteToTime));
            return Task.CompletedTask;
        }
        /// <summary>
        /// Sending goes through the same recording method, so notifications sent directly and those
        /// passed in for throttling land in one list.
        /// </summary>
        public Task SendNotificationAsync(Guid systemId, INotification notification) => HandleNotificationAsync(systemId, notification, 0);
        public Task HandleNotificationAsync(Guid systemId, INotification notification, int synchronizationPeriod)
        {
            Notifications.Add(notification);
            return Task.CompletedTask;
        }
        public Task AddRangeAsync(Guid systemId, IEnumerable<EventModel> events) => SavingError == null ? Task.CompletedTask : throw SavingError;
        /// <summary>
        /// A fixed one-hour sync period for any system.
        /// </summary>
        public Task<ScheduleModel> GetScheduleAsync(Guid systemId) => Task.FromResult(new ScheduleModel { SyncPeriodInHours = 1 });
        public Task<NotificationSettingsModel> GetNotificationSettingsAsync(Guid systemId) => Task.FromResult(NotificationSettings);
        public Task<List<Drive>> GetUsedDrivesAsync(Guid systemId) => Task.FromResult(Drives);
        public Task AddOrUpdateLastSavedEventTimeAsync(LastSavedEventTimeModel lastSavedEventTime) => Task.CompletedTask;

        /// <summary>
        /// Members the tested rules are not expected to call throw, so any unexpected call fails
        /// the test.
        /// </summary>
        public Task AddOrUpdateSettingsAsync(Guid systemId, IEnumerable<EventStorageSettingsModel> storageSettings) => throw new NotSupportedException();
        public Task<IEnumerable<EventStorageSettingsModel>> GetEnabledSettingsAsync(Guid systemId) => throw new NotSupportedException();
        public Task<List<EventModel>> GetAsync(Guid systemId, EventSearchParams searchParams) => throw new NotSupportedException();
        public Task<List<EventModel>> GetAsync(Guid systemId) => throw new NotSupportedException();
        public Task<byte[]> GetOrDefaultAsync(Guid systemId, EventModel eventModel) => throw new NotSupportedException();
        public Task SaveAsync(Guid systemId, EventWithFrame eventWithFrame) => throw new NotSupportedException();
        public void DeleteLastSentEventTime(Guid systemId) => throw new NotSupportedException();
        public Task UpdateScheduleAsync(ScheduleModel schedule) => throw new NotSupportedException();
        public Task<IEnumerable<LastSavedEventTimeModel>> GetLastSavedEventsTimeAsync(Guid systemId, Guid serverId) => throw new NotSupportedException();
        public Task AddOrUpdateNotificationSettingsAsync(Guid systemId, NotificationSettingsModel settings) => throw new NotSupportedException();
        public Task<List<DriveModel>> GetDrivesAsync(Guid systemId) => throw new NotSupportedException();
        public Task<bool> UpdateDrivesAsync(Guid systemId, IEnumerable<DriveModel> requestDrives, bool forceUpdate) => throw new NotSupportedException();
    }

    [Fact]
    public async Task RemoversCutOffAtUtcMidnightLessEachTypesEventAndFramePeriods()
    {
        Guid systemId = Guid.NewGuid(), weekly = Guid.NewGuid(), yearly = Guid.NewGuid();
        var recorder = new Recorder();
        // Week times 2 for events and day times 3 for frames on one type; year times 1 and month
        // times 0 on the other.
        recorder.Settings[systemId] = new()
        {
            new() { EventId = weekly, EventDurationPreset = TimeDurationPreset.Week, EventStorageTime = 2, FrameDurationPreset = TimeDurationPreset.Day, FrameStorageTime = 3 },
            new() { EventId = yearly, EventDurationPreset = TimeDurationPreset.Year, EventStorageTime = 1, FrameDurationPreset = TimeDurationPreset.Month, FrameStorageTime = 0 },
        };

        // Events are removed before frames, so the event cutoffs come first in Deletions.
        await new EventsRemover(recorder, recorder).RemoveEventsAsync();
        await new EventFramesRemover(recorder, recorder).RemoveEventFramesAsync();

        // Cutoffs count back from today's UTC midnight: 2 weeks is 14 days and 3 days is 3. One
        // year is taken as 365 days, and 0 months leaves today itself.
        var today = DateTime.UtcNow.Date;
        Assert.Equal(new[]
        {
            (systemId, weekly, today.AddDays(-14)), (systemId, yearly, today.AddDays(-365)),
            (systemId, weekly, today.AddDays(-3)), (systemId, yearly, today),
        }, recorder.Deletions);
    }

    [Fact]
    public async Task FrameStorageDeletesOnlyTheTypesDateFoldersBeforeTheCutoff()
    {
        string mount = Directory.CreateTempSubdirectory().FullName;
        Guid systemId = Guid.NewGuid(), type = Guid.NewGuid(), other = Guid.NewGuid();
        // Frame folders sit under the mount, a brand-and-name folder, the system id and the event
        // type.
        string Folder(Guid eventType, string name) => Path.Combine(mount, "BA", systemId.ToString(), eventType.ToString(), name);
        // Three dated folders of the type, one folder not named as a date, and one folder of
        // another type with the earliest date.
        var folders = new[] { Folder(type, "2026-01-01"), Folder(type, "2026-01-05"), Folder(type, "2026-01-10"), Folder(type, "saved"), Folder(other, "2026-01-01") };
        foreach (var folder in folders) Directory.CreateDirectory(folder);
        // Brand B and app name A are expected to make the folder BA used above.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Application:Brand"] = "B", ["Application:AppName"] = "A",
        }).Build();
        // The single main drive that the storage looks up for the system.
        var recorder = new Recorder { Drives = { new Drive { DriveRole = DriveRole.Main, MountPoint = mount } } };
        try
        {
            // The cutoff equals the middle dated folder.
            await new EventFrameStorage(recorder, configuration, NullLogger<EventFrameStorage>.Instance).DeleteAsync(systemId, type, new DateTime(2026, 1, 5));

            // Only the type's folder dated before the cutoff is deleted; the folder on the cutoff,
            // the later one, the non-date folder and the other type's folder all remain.
            Assert.Equal(new[] { false, true, true, true, true }, folders.Select(Directory.Exists));
        }
        finally
        {
            // Removes the temporary mount folder even when an assertion fails.
            Directory.Delete(mount, true);
        }
    }

    [Fact]
    public async Task NotificationsAreThrottledPerSystemAndKindForTheSyncPeriod()
    {
        var recorder = new Recorder();
        var service = new NotificationService(recorder);
        Guid first = Guid.NewGuid(), second = Guid.NewGuid(), unthrottled = Guid.NewGuid();
        var syncError = new SynchronizationErrorNotification();
        var lowSpace = new LowDriveFreeSpaceNotification(10, new List<string> { "/mnt/a" });

        // The same kind for the same system within the period is sent only once.
        await service.HandleNotificationAsync(first, syncError, 1);
        await service.HandleNotificationAsync(first, syncError, 1);
        Assert.Single(recorder.Notifications);

        // A different kind, or a different system, is not held back: 3 in all.
        await service.HandleNotificationAsync(first, lowSpace, 1);
        await service.HandleNotificationAsync(second, syncError, 1);
        Assert.Equal(3, recorder.Notifications.Count);

        // Clearing the first system's record lets its sync error go out again (4), and a period of
        // 0 throttles nothing, so both unthrottled calls go out (6).
        service.DeleteLastSentEventTime(first);
        await service.HandleNotificationAsync(first, syncError, 1);
        await service.HandleNotificationAsync(unthrottled, syncError, 0);
        await service.HandleNotificationAsync(unthrottled, syncError, 0);
        Assert.Equal(6, recorder.Notifications.Count);
    }

    [Fact]
    public async Task EventServiceWarnsOfDrivesWhoseFreeShareIsBelowTheThresholdAndOfSavingFailures()
    {
        // Runs one AddEventsAsync against a fresh Recorder and returns the bodies of the
        // notifications it raised; the threshold is 10 percent, drive a has the given free space
        // out of 1000, and drive b is half free.
        async Task<string[]> Notified(long freeSpace, bool lowSpaceEnabled = true, Exception savingError = null, EventModel[] events = null)
        {
            var recorder = new Recorder
            {
                NotificationSettings = new() { LowDriveFreeSpaceErrorNotificationEnabled = lowSpaceEnabled, DriveFreeSpacePercentage = 10, SynchronizationErrorNotificationEnabled = true },
                Drives = { new Drive { MountPoint = "/mnt/a", TotalSpace = 1000, FreeSpace = freeSpace }, new Drive { MountPoint = "/mnt/b", TotalSpace = 1000, FreeSpace = 500 } },
                SavingError = savingError,
            };
            var service = new EventService(recorder, NullLogger<EventService>.Instance, recorder, recorder, recorder, recorder, recorder);
            await service.AddEventsAsync(Guid.NewGuid(), Guid.NewGuid(), events ?? new[] { new EventModel() });
            return recorder.Notifications.Select(notification => notification.GetBody(false)).ToArray();
        }

        // 99 of 1000 is 9.9 percent, below 10, so only drive a is named.
        Assert.Equal(new[] { "Free space on drives /mnt/a is below 10%." }, await Notified(99));
        // 100 of 1000 is exactly 10 percent, which is not below the threshold.
        Assert.Empty(await Notified(100));
        // With low space mails off, even a full drive raises nothing.
        Assert.Empty(await Notified(0, lowSpaceEnabled: false));
        // An empty batch, with both drives at least half free, raises nothing.
        Assert.Empty(await Notified(500, events: Array.Empty<EventModel>()));
        // A throwing save raises the synchronization error notification.
        Assert.Equal(new[] { new SynchronizationErrorNotification().GetBody(false) }, await Notified(500, savingError: new InvalidOperationException()));
    }
}
