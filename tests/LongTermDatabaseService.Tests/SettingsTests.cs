/*
 * Integration tests for the settings HTTP API of the service run by ServiceFixture, with direct
 * SQL reads through Scalar and Execute to check which rows were written. Each test uses a fresh
 * system id, so rows left by other tests do not affect the counts. Drives come from MountDrive,
 * and their ids are looked up by mount point before roles are PATCHed. The password test puts the
 * root hash back in a finally block, so clients made later with the fixture's root password still
 * authenticate.
 */
using System.Net;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Models;
using LongTermDatabaseService.Services.Migration;
using LongTermDatabaseService.Validators;
using Services.Common.DateTimeTools;

namespace LongTermDatabaseService.Tests;

/// <summary>
/// xUnit runs the tests of one collection one at a time, so these tests never overlap with others
/// in the "Service" collection.
/// </summary>
[Collection("Service")]
public class SettingsTests
{
    private readonly ServiceFixture _service;

    public SettingsTests(ServiceFixture service)
    {
        _service = service;
    }

    /// <summary>
    /// The table name is interpolated into the SQL, while the system id goes in as a parameter; the
    /// cast to long matches the bigint that count(*) returns.
    /// </summary>
    private long CountRows(string table, Guid systemId) =>
        (long)_service.Scalar(_service.SettingsDatabase, $"SELECT count(*) FROM {table} WHERE system_id = @id", ("id", systemId));

    /// <summary>
    /// Builds one event storage entry for a PATCH body. Frame fields are fixed at preset 1 and time
    /// 1; callers vary only the event preset, the event storage time and ShouldSaveEvent.
    /// </summary>
    private static object EventSettings(Guid eventId, bool save, int preset = 0, int time = 3) => new
    {
        EventId = eventId, ShouldSaveEvent = save, EventDurationPreset = preset, EventStorageTime = time,
        ShouldSaveFrame = true, FrameDurationPreset = 1, FrameStorageTime = 1,
    };

    [Fact]
    public async Task ANewSystemReadsItsDrivesAndDefaultsAndOnlyTheDrivesAreStored()
    {
        string mount = _service.MountDrive();
        var systemId = Guid.NewGuid();
        using var client = _service.CreateClient();

        // A GET for a system id never seen before still answers, with the drives found now and
        // default values for the other parts.
        var settings = await client.GetJsonAsync($"/api/v1/settings/{systemId}");

        // The drive just mounted must be listed by its mount point with role 0, meaning no role is
        // assigned yet.
        Assert.Contains(settings.GetProperty("drives").EnumerateArray(), drive =>
            drive.GetProperty("mountPoint").GetString() == mount && drive.GetProperty("driveRole").GetInt32() == 0);
        // The default schedule is a sync at midnight every 24 hours, compared as raw JSON, so
        // property order matters too.
        Assert.Equal("{\"syncStartTime\":\"00:00:00\",\"syncPeriodInHours\":24}", settings.GetProperty("schedule").GetRawText());
        Assert.Equal(0, settings.GetProperty("eventSettings").GetArrayLength());
        var notifications = settings.GetProperty("notificationSettings");
        Assert.False(notifications.GetProperty("lowDriveFreeSpaceErrorNotificationEnabled").GetBoolean());
        Assert.Equal("", notifications.GetProperty("smtpServerAddress").GetString());
        Assert.Equal(settings.GetProperty("schedule").GetRawText(), (await client.GetJsonAsync($"/api/v1/settings/{systemId}/schedule")).GetRawText());
        Assert.Equal("[]", (await client.GetJsonAsync($"/api/v1/settings/{systemId}/events")).GetRawText());
        Assert.True(CountRows("drives", systemId) > 0);
        // Reading stores the discovered drives but leaves schedule and notification settings
        // unwritten until a PATCH.
        Assert.Equal(0, CountRows("schedule", systemId) + CountRows("notification_settings", systemId));
    }

    [Fact]
    public async Task PatchStoresEveryPartAndASecondPatchUpdatesTheSameRows()
    {
        string main = _service.MountDrive(), duplicate = _service.MountDrive();
        var systemId = Guid.NewGuid();
        using var client = _service.CreateClient();
        // Maps each mount point to its drive id; the lookup also makes the service store the
        // drives, so the PATCH can refer to them.
        var ids = await client.GetDriveIdsAsync(systemId);
        Guid typeA = Guid.NewGuid(), typeB = Guid.NewGuid();
        // Gives the two mounted drives different roles, 1 and 2, so the one-drive-per-role rule is
        // kept.
        var drives = new[] { new { Id = ids[main], DriveRole = 1 }, new { Id = ids[duplicate], DriveRole = 2 } };
        var notifications = new
        {
            AddressFrom = "sender@example.com", AddressesTo = new[] { "a@example.com" }, SmtpServerAddress = "127.0.0.1",
            SmtpServerPort = 2525, LanguageLocale = "ru", DriveFreeSpacePercentage = 15, LowDriveFreeSpaceErrorNotificationEnabled = true,
        };

        var first = await client.PatchAsync($"/api/v1/settings/{systemId}", Api.Json(Api.Settings(drives,
            new[] { EventSettings(typeA, true), EventSettings(typeB, true) }, notifications, syncPeriodInHours: 3)));
        Assert.Equal(HttpStatusCode.OK, first.StatusCode);

        var settings = await client.GetJsonAsync($"/api/v1/settings/{systemId}");
        var roles = settings.GetProperty("drives").EnumerateArray().ToDictionary(d => d.GetProperty("mountPoint").GetString(), d => d.GetProperty("driveRole").GetInt32());
        Assert.Equal((1, 2), (roles[main], roles[duplicate]));
        Assert.Equal(3, settings.GetProperty("schedule").GetProperty("syncPeriodInHours").GetInt32());
        Assert.Equal(2, settings.GetProperty("eventSettings").GetArrayLength());
        var storedNotifications = settings.GetProperty("notificationSettings");
        Assert.Equal(("ru", 15), (storedNotifications.GetProperty("languageLocale").GetString(), storedNotifications.GetProperty("driveFreeSpacePercentage").GetInt32()));
        // The stored SMTP user name equals the sender address, although the request sets no user
        // name.
        Assert.Equal("sender@example.com", storedNotifications.GetProperty("smtpUserName").GetString());

        // The second PATCH changes type A to preset 2 and time 7, turns off saving for type B and
        // sets the sync period to 5.
        var second = await client.PatchAsync($"/api/v1/settings/{systemId}", Api.Json(Api.Settings(drives,
            new[] { EventSettings(typeA, true, preset: 2, time: 7), EventSettings(typeB, false) }, notifications, syncPeriodInHours: 5)));
        Assert.Equal(HttpStatusCode.OK, second.StatusCode);

        // The events endpoint lists only types with saving on, so type B drops out even though its
        // row remains.
        var enabled = (await client.GetJsonAsync($"/api/v1/settings/{systemId}/events")).EnumerateArray().ToList();
        var only = Assert.Single(enabled);
        Assert.Equal((typeA, 2, 7), (only.GetProperty("eventId").GetGuid(), only.GetProperty("eventDurationPreset").GetInt32(), only.GetProperty("eventStorageTime").GetInt32()));
        Assert.Equal(5, (await client.GetJsonAsync($"/api/v1/settings/{systemId}/schedule")).GetProperty("syncPeriodInHours").GetInt32());
        // Counts of 1, 2 and 1 show that the second PATCH updated the existing rows instead of
        // adding new ones.
        Assert.Equal((1, 2, 1), (CountRows("schedule", systemId), CountRows("event_storage_settings", systemId), CountRows("notification_settings", systemId)));
    }

    [Fact]
    public async Task PatchRefusesRepeatedRolesUnknownDrivesTakenRolesBadPresetsAndArchivesUnlessForced()
    {
        string first = _service.MountDrive(), second = _service.MountDrive();
        var systemId = Guid.NewGuid();
        using var client = _service.CreateClient();
        var ids = await client.GetDriveIdsAsync(systemId);
        // Returns the status code and the body text, because refusals are checked by their exact
        // message.
        async Task<(HttpStatusCode, string)> Patch(object settings, string query = "")
        {
            var response = await client.PatchAsync($"/api/v1/settings/{systemId}{query}", Api.Json(settings));
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }
        // Turns (mount, role) pairs into the drive entries of a request, using the ids read
        // earlier.
        object Drives(params (string Mount, int Role)[] roles) => roles.Select(r => new { Id = ids[r.Mount], DriveRole = r.Role });

        Assert.Equal((HttpStatusCode.BadRequest, "Only one drive can be selected for each role"),
            await Patch(Api.Settings((IEnumerable<object>)Drives((first, 1), (second, 1)))));
        // An id that matches no stored drive is refused with the same message as a role that is
        // already taken.
        Assert.Equal((HttpStatusCode.BadRequest, "This driveRole is already assigned to another drive"),
            await Patch(Api.Settings(new[] { new { Id = Guid.NewGuid(), DriveRole = 1 } })));
        // Preset 9 is outside the defined presets, so the request is refused before anything is
        // stored.
        Assert.Equal((HttpStatusCode.BadRequest, "Incorrect duration preset for event"),
            await Patch(Api.Settings(Array.Empty<object>(), new[] { EventSettings(Guid.NewGuid(), true, preset: 9) })));

        // The first drive takes role 1 here, and that role is then still held for the next PATCH.
        Assert.Equal(HttpStatusCode.OK, (await Patch(Api.Settings((IEnumerable<object>)Drives((first, 1))))).Item1);
        // The second drive cannot take Main while the first keeps it.
        Assert.Equal((HttpStatusCode.BadRequest, "This driveRole is already assigned to another drive"),
            await Patch(Api.Settings((IEnumerable<object>)Drives((second, 1)))));

        // A SampleArchive folder holding ArchiveLogicDrive.xml marks the second drive as already
        // holding an archive.
        Directory.CreateDirectory(Path.Combine(second, "SampleArchive"));
        File.WriteAllText(Path.Combine(second, "SampleArchive", "ArchiveLogicDrive.xml"), "<archive/>");
        // Setting role 0 on a drive with an archive succeeds; only giving it a working role
        // triggers the check.
        Assert.Equal(HttpStatusCode.OK, (await Patch(Api.Settings((IEnumerable<object>)Drives((second, 0))))).Item1);
        // A Conflict response carries the mount point of the drive with the archive as its body,
        // and nothing changes.
        Assert.Equal((HttpStatusCode.Conflict, second), await Patch(Api.Settings((IEnumerable<object>)Drives((second, 2)))));
        // The force=true query skips the archive check, so the same request now succeeds.
        Assert.Equal(HttpStatusCode.OK, (await Patch(Api.Settings((IEnumerable<object>)Drives((second, 2))), "?force=true")).Item1);
    }

    [Fact]
    public async Task LastSavedEventTimesAreStoredPerTypeAndReplaced()
    {
        var systemId = Guid.NewGuid();
        Guid typeA = Guid.NewGuid(), typeB = Guid.NewGuid();
        var time = new DateTime(2026, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        // Times are kept per system id and per server id, and the server id is part of the route.
        string url = $"/api/v1/settings/{systemId}/last-saved-events-time/{Api.ServerId}";
        using var client = _service.CreateClient();

        await client.PatchAsync(url, Api.Json(new[] { new { EventTypeId = typeA, EventTime = time }, new { EventTypeId = typeB, EventTime = time.AddHours(1) } }));
        // The second PATCH names only type A, so this shows that types missing from a request keep
        // their times.
        await client.PatchAsync(url, Api.Json(new[] { new { EventTypeId = typeA, EventTime = time.AddDays(1) } }));

        // Times are converted to UTC before comparing, so an offset or Local kind in the reply
        // does not cause a mismatch.
        var times = (await client.GetJsonAsync(url)).EnumerateArray().ToDictionary(
            t => t.GetProperty("eventTypeId").GetGuid(), t => t.GetProperty("eventTime").GetDateTime().ToUniversalTime());
        // Type A holds the later time from the second PATCH, and type B still holds the time from
        // the first.
        Assert.Equal(new Dictionary<Guid, DateTime> { [typeA] = time.AddDays(1), [typeB] = time.AddHours(1) }, times);
    }

    [Fact]
    public async Task ChangePasswordReplacesTheRootPasswordAndRefusesOneOutsideThePattern()
    {
        using var client = _service.CreateClient();
        try
        {
            // A password with a space does not match the allowed pattern and is refused.
            var refused = await client.PutAsync("/api/v1/change-password", Api.Json(new { NewPassword = "with space" }));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // The refused change left the old password working.
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/v1/ping-with-auth")).StatusCode);

            var changed = await client.PutAsync("/api/v1/change-password", Api.Json(new { NewPassword = "New_password2" }));
            Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
            // After the change, the client built with the old password is rejected.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/v1/ping-with-auth")).StatusCode);
            using var changedClient = _service.CreateClient("New_password2");
            Assert.Equal(HttpStatusCode.OK, (await changedClient.GetAsync("/api/v1/ping-with-auth")).StatusCode);
        }
        finally
        {
            // Puts back the SHA-256 hash of the fixture's root password, even when an assertion
            // failed, so clients made later by other tests can log in.
            _service.Execute(_service.SettingsDatabase, "UPDATE users SET password_hash = @hash WHERE user_name = 'root'",
                ("hash", global::Services.Common.StringHasher.GetSha256Hash(ServiceFixture.RootPassword)));
        }
    }

    [Fact]
    public async Task MigrationMovesFromNotStartedToCompletedWithEveryDatabaseAtItsLatestMigration()
    {
        // Restarting the service resets the migration state, so the status starts at NotStarted.
        _service.Stop();
        _service.Start();
        string main = _service.MountDrive();
        var systemId = Guid.NewGuid();
        using var client = _service.CreateClient();
        // Assigning a role to the mounted drive gives the migration an event database to bring up
        // to date.
        await client.AssignRolesAsync(systemId, (main, 1));

        Assert.Equal((int)MigrationStatus.NotStarted, (await client.GetJsonAsync("/api/v1/migration/status")).GetInt32());
        // Migration runs within this request, since the very next status read already expects
        // Completed.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/v1/migration/migrate", null)).StatusCode);
        Assert.Equal((int)MigrationStatus.Completed, (await client.GetJsonAsync("/api/v1/migration/status")).GetInt32());

        // Migration ids begin with a timestamp, so the lexically largest id is the newest
        // migration applied.
        string latest = "SELECT max(migration_id) FROM \"__EFMigrationsHistory\"";
        Assert.Equal("20230809090659_AddSmtpUserName", _service.Scalar(_service.SettingsDatabase, latest));
        // The event database name is derived from the drive id and the system id, the same way the
        // service names it.
        var eventDatabase = EventDatabaseUtils.GetShortDatabaseName((await client.GetDriveIdsAsync(systemId))[main], systemId);
        Assert.Equal("20230801000000_InitialCreate", _service.Scalar(eventDatabase, latest));
    }

    [Fact]
    public void SettingsValidatorAllowsOneDrivePerRoleButAnyNumberWithNoneAndOnlyDefinedPresets()
    {
        // Runs the request validator in-process, with no HTTP call, so every error message can be
        // checked on its own.
        var validator = new SettingsValidator();
        UpdateSettingsRequest Request(DriveRole[] roles, TimeDurationPreset eventPreset = TimeDurationPreset.Day,
            TimeDurationPreset framePreset = TimeDurationPreset.Year) => new()
        {
            Drives = roles.Select(role => new DriveRequest { Id = Guid.NewGuid(), DriveRole = role }).ToList(),
            EventSettings = new[] { new EventStorageSettingsRequest { EventDurationPreset = eventPreset, FrameDurationPreset = framePreset } },
        };
        string[] Errors(UpdateSettingsRequest request) => validator.Validate(request).Errors.Select(e => e.ErrorMessage).ToArray();

        // Several drives with role None pass together with one drive each for Main, Duplicate and
        // Reserved.
        Assert.Empty(Errors(Request(new[] { DriveRole.None, DriveRole.None, DriveRole.Main, DriveRole.Duplicate, DriveRole.Reserved })));
        Assert.Equal(new[] { "Only one drive can be selected for each role" }, Errors(Request(new[] { DriveRole.Reserved, DriveRole.Reserved })));
        // Casting 4 produces a preset value outside the defined ones, so only the event preset
        // error appears.
        Assert.Equal(new[] { "Incorrect duration preset for event" }, Errors(Request(new[] { DriveRole.Main }, eventPreset: (TimeDurationPreset)4)));
        // A value of -1 is also undefined and is reported as a frame error, separate from the
        // event error.
        Assert.Equal(new[] { "Incorrect duration preset for frame" }, Errors(Request(new[] { DriveRole.Main }, framePreset: (TimeDurationPreset)(-1))));
    }
}
