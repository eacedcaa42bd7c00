/*
 * Drives the running service over HTTP to check timed removal of old events and frames, mail
 * notifications and the Swagger routes. All tests share one ServiceFixture process. Two of them
 * stop it and start it again with an extra environment variable, and that environment stays in
 * effect for later tests until the next restart. Each test makes a fresh system id, so data from
 * other tests in the same settings database does not mix in. Clients have to be created after each
 * Start, because every start moves the service to a new port.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json;

namespace LongTermDatabaseService.Tests;

[Collection("Service")]
public class NotificationsAndRemovalTests
{
    /// <summary>
    /// Folder under a drive's mount point where the service is expected to write frame folders.
    /// </summary>
    private const string StorageFolder = "SampleLongTermDatabase";
    private readonly ServiceFixture _service;

    public NotificationsAndRemovalTests(ServiceFixture service)
    {
        _service = service;
    }

    /// <summary>
    /// A time zone file (made by zic, which keeps whole minutes) whose local midnight falls on the
    /// first whole minute at least the given seconds from now.
    /// </summary>
    private static string TimeZoneWithMidnightIn(int seconds)
    {
        // Adding 59 seconds before taking whole minutes rounds now-plus-seconds up to a whole
        // minute; for example, with now at 10:30:20 UTC and 8 seconds, this gives 10:31:27, which
        // is minute 631.
        var then = DateTime.UtcNow.AddSeconds(seconds + 59).TimeOfDay;
        // The offset that turns that minute into local midnight: 1440 - 631 = 809 minutes.
        int offset = (1440 - (int)then.TotalMinutes) % 1440;
        // Folding into -720..720 keeps the offset within half a day, so 809 becomes -631, written
        // as -10:31, and local midnight falls at 10:31:00 UTC.
        if (offset > 720) offset -= 1440;
        string folder = Directory.CreateTempSubdirectory().FullName;
        // One zone line with that fixed offset and no daylight rules.
        File.WriteAllText(Path.Combine(folder, "zone"), $"Zone Test/Midnight {(offset < 0 ? "-" : "")}{Math.Abs(offset) / 60}:{Math.Abs(offset) % 60:00} - TST\n");
        // Waiting for zic ensures the compiled file exists under Test/Midnight in the folder
        // before its path is returned.
        using var zic = Process.Start("zic", $"-d {folder} {Path.Combine(folder, "zone")}")!;
        zic.WaitForExit();
        return Path.Combine(folder, "Test", "Midnight");
    }

    [Fact]
    public async Task AtLocalMidnightOldEventsAndFrameFoldersOfTypesWithSettingsAreRemoved()
    {
        // A bind-mounted drive, given role 1 below, where the service keeps events and frames.
        string main = _service.MountDrive();
        var systemId = Guid.NewGuid();
        Guid kept = Guid.NewGuid(), removed = Guid.NewGuid();
        using (var client = _service.CreateClient())
        {
            var ids = await client.GetDriveIdsAsync(systemId);
            // Only the removed type gets storage settings: events and frames are both kept for 2
            // units of preset 0, and the test expects five days to exceed that while today does
            // not. The kept type has no settings, so none of its data is removed.
            var storage = new { EventId = removed, ShouldSaveEvent = true, EventDurationPreset = 0, EventStorageTime = 2, ShouldSaveFrame = true, FrameDurationPreset = 0, FrameStorageTime = 2 };
            await client.PatchAsync($"/api/v1/settings/{systemId}", Api.Json(Api.Settings(new[] { new { Id = ids[main], DriveRole = 1 } }, new object[] { storage })));
            // Each event carries its own number n and a one-byte frame, so the surviving events
            // can be told apart and each one writes a frame folder for its type and UTC date.
            await client.PostEventsAsync(systemId,
                Api.Event(removed, DateTime.UtcNow.AddDays(-5), new { n = 1 }, frame: new byte[] { 1 }),
                Api.Event(removed, DateTime.UtcNow, new { n = 2 }, frame: new byte[] { 2 }),
                Api.Event(kept, DateTime.UtcNow.AddDays(-5), new { n = 3 }, frame: new byte[] { 3 }));
        }

        _service.Stop();
        // Restarting with TZ set to the generated zone puts the service's local midnight between 8
        // and 68 seconds from now, which is when removal is expected to run.
        _service.Start(("TZ", TimeZoneWithMidnightIn(8)));
        // A new client is needed, because the restart gave the service a new port.
        using var restarted = _service.CreateClient();
        // Frame folder path for a type and a day, named by the UTC date daysAgo days back.
        string Folder(Guid type, int daysAgo) => Path.Combine(main, StorageFolder, systemId.ToString(), type.ToString(), DateTime.UtcNow.AddDays(-daysAgo).ToString("yyyy-MM-dd"));
        // Starts as null, so the loop condition holds and the loop runs at least once.
        int[] stored = null;
        // Events are removed before frames, so both are waited for.
        for (var attempt = 0; attempt < 90 && (stored?.Length != 2 || Directory.Exists(Folder(removed, 5))); attempt++)
        {
            // Polls once a second for up to 90 seconds, and stops once two events remain and the
            // removed type's old frame folder is gone.
            await Task.Delay(1000);
            stored = (await restarted.GetJsonAsync($"/api/v1/events/{systemId}")).EnumerateArray()
                .Select(ev => ev.GetProperty("coreEvent").GetProperty("coreevent").GetProperty("rawevent").GetProperty("n").GetInt32()).ToArray();
        }

        // Only the old event of the removed type has gone; the kept type's old event and today's
        // event remain, listed with 3 first.
        Assert.Equal(new[] { 3, 2 }, stored);
        // Frames follow the same rule: the removed type's old folder is gone, while its folder for
        // today and the kept type's old folder stay.
        Assert.Equal((false, true, true), (Directory.Exists(Folder(removed, 5)), Directory.Exists(Folder(removed, 0)), Directory.Exists(Folder(kept, 5))));
    }

    /// <summary>
    /// Notification settings that point at the local sink's port; with a free space threshold of
    /// 100 percent, the tests expect any mounted drive to be reported whenever low space mails are
    /// on.
    /// </summary>
    private static object Notifications(SmtpSink sink, string language = "en", bool lowSpace = true, bool syncError = false, string server = "127.0.0.1") => new
    {
        SmtpAuthorizationType = 0, AddressFrom = "service@example.com", AddressesTo = new[] { "one@example.com", "two@example.com" },
        SmtpServerAddress = server, SmtpServerPort = sink.Port, LanguageLocale = language,
        LowDriveFreeSpaceErrorNotificationEnabled = lowSpace, DriveFreeSpacePercentage = 100, SynchronizationErrorNotificationEnabled = syncError,
    };

    /// <summary>
    /// Creates a new system, optionally with a freshly mounted main drive, saves the given
    /// notification settings and checks that the save answered OK; the returned mount is null when
    /// there is no drive.
    /// </summary>
    private async Task<(Guid SystemId, string Mount)> SystemWithNotificationsAsync(HttpClient client, object notifications, bool withDrive = true)
    {
        var systemId = Guid.NewGuid();
        var drives = new List<object>();
        string mount = null;
        if (withDrive)
        {
            mount = _service.MountDrive();
            drives.Add(new { Id = (await client.GetDriveIdsAsync(systemId))[mount], DriveRole = 1 });
        }

        var response = await client.PatchAsync($"/api/v1/settings/{systemId}", Api.Json(Api.Settings(drives, notifications: notifications)));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (systemId, mount);
    }

    [Fact]
    public async Task LowFreeSpaceIsMailedOncePerSyncPeriodInTheSettingsLanguage()
    {
        using var sink = new SmtpSink();
        using var client = _service.CreateClient();
        var (systemId, mount) = await SystemWithNotificationsAsync(client, Notifications(sink));

        // Both posts trigger the low space check, but only one mail is expected within the sync
        // period.
        Assert.Equal(HttpStatusCode.OK, (await client.PostEventsAsync(systemId, Api.Event(Guid.NewGuid(), DateTime.UtcNow, new { }))).StatusCode);
        await client.PostEventsAsync(systemId, Api.Event(Guid.NewGuid(), DateTime.UtcNow, new { }));

        // Single confirms that the second post was throttled; each message gives its recipients
        // and full text.
        var (recipients, text) = Assert.Single(sink.Messages);
        Assert.Equal(new[] { "one@example.com", "two@example.com" }, recipients);
        Assert.Contains($"Free space on drives {mount} is below 100%.", text);

        // A separate system is throttled on its own, so its first post mails again, this time with
        // Russian text.
        var (russianSystem, russianMount) = await SystemWithNotificationsAsync(client, Notifications(sink, "ru"));
        await client.PostEventsAsync(russianSystem, Api.Event(Guid.NewGuid(), DateTime.UtcNow, new { }));
        Assert.Contains($"Свободного места на дисках {russianMount} меньше 100%.", sink.Messages.Last().Text);
    }

    [Fact]
    public async Task StoringFailureIsMailedAndSettingsThatCannotSendAreLoggedWhileTheEventsAreStored()
    {
        using var sink = new SmtpSink();
        using var client = _service.CreateClient();
        // No drive is configured, so storing fails; low space mails are off, so only a
        // synchronization error mail can arrive.
        var (systemId, _) = await SystemWithNotificationsAsync(client, Notifications(sink, lowSpace: false, syncError: true), withDrive: false);

        // The post still answers OK even though storing failed.
        Assert.Equal(HttpStatusCode.OK, (await client.PostEventsAsync(systemId, Api.Event(Guid.NewGuid(), DateTime.UtcNow, new { }))).StatusCode);
        Assert.Contains("Subject: Event synchronization error", Assert.Single(sink.Messages).Text);

        // An empty server address makes settings that cannot send; this system has a drive, so its
        // events are stored.
        var (noServer, _) = await SystemWithNotificationsAsync(client, Notifications(sink, server: ""));
        Assert.Equal(HttpStatusCode.OK, (await client.PostEventsAsync(noServer, Api.Event(Guid.NewGuid(), DateTime.UtcNow, new { }))).StatusCode);
        // Still one message, so nothing reached the sink for this system.
        Assert.Single(sink.Messages);
        Assert.Equal(1, (await client.GetJsonAsync($"/api/v1/events/{noServer}")).GetArrayLength());
        // The captured service output must contain this fixed identifier, which is expected to be
        // logged for settings that cannot send.
        Assert.Contains("05C0B2AA-EF18-4A35-BA15-540E8108B067", _service.Output);
    }

    [Fact]
    public async Task SwaggerDescribesEveryRouteOnlyInDevelopment()
    {
        // A client with no credentials; outside Development, both Swagger routes answer not found.
        using (var client = _service.CreateClient(null))
        {
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/swagger/v1/swagger.json")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/swagger/index.html")).StatusCode);
        }

        _service.Stop();
        // Restarts in Development; the process keeps this environment for later tests until the
        // next restart.
        _service.Start(("ASPNETCORE_ENVIRONMENT", "Development"));
        using var development = _service.CreateClient(null);
        // Route names are sorted ordinally, so the check does not depend on the order in which the
        // document lists them.
        var paths = (await development.GetJsonAsync("/swagger/v1/swagger.json")).GetProperty("paths").EnumerateObject().Select(path => path.Name);
        Assert.Equal(new[]
        {
            "/api/v1/change-password", "/api/v1/events/{systemId}", "/api/v1/events/{systemId}/frame", "/api/v1/events/{systemId}/search",
            "/api/v1/events/{systemId}/{serverId}", "/api/v1/migration/migrate", "/api/v1/migration/status", "/api/v1/ping", "/api/v1/ping-with-auth",
            "/api/v1/settings/{systemId}", "/api/v1/settings/{systemId}/events", "/api/v1/settings/{systemId}/last-saved-events-time/{serverId}",
            "/api/v1/settings/{systemId}/schedule",
        }, paths.Order(StringComparer.Ordinal));
        Assert.Equal(HttpStatusCode.OK, (await development.GetAsync("/swagger/index.html")).StatusCode);
    }
}
