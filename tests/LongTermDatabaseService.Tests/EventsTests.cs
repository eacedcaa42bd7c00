/*
 * End-to-end tests of the event endpoints against a running service and its PostgreSQL server,
 * reached through ServiceFixture. They cover drive roles creating per-drive tablespaces and
 * databases, storing events and frames on the Main and Duplicate drives, refusing bad input,
 * listing, searching with filters and comparisons, looking up frames, and reading while settings
 * are patched. Each test makes a fresh system id and mounts its own drives, so data from other
 * tests does not show up in its results. Roles are assigned through PATCH settings, and stored
 * rows are counted directly in a drive's event database.
 */
using System.Net;
using System.Text.Json;
using LongTermDatabaseService.Database;

namespace LongTermDatabaseService.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other.
/// </summary>
[Collection("Service")]
public class EventsTests
{
    private const string StorageFolder = "SampleLongTermDatabase";
    /// <summary>
    /// UTC midnight, so frames of events on this day go under the 2026-12-01 date folder that the
    /// tests below expect.
    /// </summary>
    private static readonly DateTime Day = new(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
    private readonly ServiceFixture _service;

    public EventsTests(ServiceFixture service)
    {
        _service = service;
    }

    /// <summary>
    /// Makes a new system whose first freshly mounted drive is Main (role 1) and whose second is
    /// Duplicate (role 2), failing the test unless the PATCH returns 200.
    /// </summary>
    private async Task<(Guid SystemId, string Main, string Duplicate, HttpClient Client)> NewSystemWithMainAndDuplicateAsync()
    {
        var systemId = Guid.NewGuid();
        string main = _service.MountDrive(), duplicate = _service.MountDrive();
        var client = _service.CreateClient();
        var response = await client.AssignRolesAsync(systemId, (main, 1), (duplicate, 2));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (systemId, main, duplicate, client);
    }

    /// <summary>
    /// Counts the rows of the events table in the database the service made for this drive and
    /// system, found from the drive id through EventDatabaseUtils' short name.
    /// </summary>
    private async Task<long> CountStoredEventsAsync(HttpClient client, Guid systemId, string mount)
    {
        var ids = await client.GetDriveIdsAsync(systemId);
        string database = EventDatabaseUtils.GetShortDatabaseName(ids[mount], systemId);
        return (long)_service.Scalar(database, "SELECT count(*) FROM events");
    }

    [Fact]
    public async Task RolesMakeATablespaceAndDatabasePerDriveThatARestartFindsAgain()
    {
        var systemId = Guid.NewGuid();
        string main = _service.MountDrive(), duplicate = _service.MountDrive();
        using var client = _service.CreateClient();
        var drives = await client.GetJsonAsync($"/api/v1/settings/{systemId}");
        var newDrives = drives.GetProperty("drives").EnumerateArray()
            .Where(drive => drive.GetProperty("mountPoint").GetString() is var mount && (mount == main || mount == duplicate));
        // Freshly mounted drives are already listed in the settings, with role 0, before any role
        // is assigned.
        Assert.Equal(new[] { 0, 0 }, newDrives.Select(drive => drive.GetProperty("driveRole").GetInt32()));

        Assert.Equal(HttpStatusCode.OK, (await client.AssignRolesAsync(systemId, (main, 1), (duplicate, 2))).StatusCode);
        var ids = await client.GetDriveIdsAsync(systemId);
        foreach (var mount in new[] { main, duplicate })
        {
            // Each drive with a role gets a tablespace at
            // mount/SampleLongTermDatabase/db/systemId, named from the drive id in N format (32
            // hex digits, no dashes), and the system's event database on that drive lives in it.
            string folder = Path.Combine(mount, StorageFolder, "db", systemId.ToString());
            string tablespace = $"tablespace_event_drive_{ids[mount]:N}";
            Assert.Equal(folder, _service.Scalar("postgres",
                "SELECT pg_tablespace_location(oid) FROM pg_tablespace WHERE spcname = @name", ("name", tablespace)));
            Assert.Equal(tablespace, _service.Scalar("postgres",
                "SELECT t.spcname::text FROM pg_database d JOIN pg_tablespace t ON d.dattablespace = t.oid WHERE d.datname = @name",
                ("name", EventDatabaseUtils.GetShortDatabaseName(ids[mount], systemId))));
        }

        // After a restart the service must find the existing databases again: an event posted
        // afterwards lands in Main's database, and the output shows no creation error.
        _service.Stop();
        _service.Start();
        using var restarted = _service.CreateClient();
        var stored = await restarted.PostEventsAsync(systemId, Api.Event(Guid.NewGuid(), Day, new { speed = 1 }));
        Assert.Equal(HttpStatusCode.OK, stored.StatusCode);
        Assert.Equal(1, await CountStoredEventsAsync(restarted, systemId, main));
        Assert.DoesNotContain("creating error", _service.Output);
    }

    [Fact]
    public async Task EventsAndFramesGoToMainAndDuplicateAndTheNewestTimeIsRecorded()
    {
        var (systemId, main, duplicate, client) = await NewSystemWithMainAndDuplicateAsync();
        var eventType = Guid.NewGuid();
        // Posted out of time order (09:00, 10:00, 08:00), two with frames, so the checks below can
        // show that the recorded time is the newest, 10:00, and not the last one posted, 08:00.
        var response = await client.PostEventsAsync(systemId,
            Api.Event(eventType, Day.AddHours(9), new { speed = 1 }, frame: new byte[] { 1, 2, 3 }),
            Api.Event(eventType, Day.AddHours(10), new { speed = 2 }),
            Api.Event(eventType, Day.AddHours(8), new { speed = 3 }, frame: new byte[] { 4 }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        foreach (var mount in new[] { main, duplicate })
        {
            Assert.Equal(3, await CountStoredEventsAsync(client, systemId, mount));
            string dateFolder = Path.Combine(mount, StorageFolder, systemId.ToString(), eventType.ToString(), "2026-12-01");
            // Sorted by length because the files are named by record id, so directory order says
            // nothing about which frame is which.
            var frames = Directory.GetFiles(dateFolder).Select(File.ReadAllBytes).OrderBy(frame => frame.Length);
            Assert.Equal(new[] { new byte[] { 4 }, new byte[] { 1, 2, 3 } }, frames);
        }

        // A frame file is named after the id of its stored event.
        var ids = await client.GetDriveIdsAsync(systemId);
        // Finds the 08:00 record by its timestamp in Main's database; its id is then expected as a
        // file name in Main's date folder.
        var recordId = (Guid)_service.Scalar(EventDatabaseUtils.GetShortDatabaseName(ids[main], systemId),
            "SELECT id FROM events WHERE timestamp = @time", ("time", Day.AddHours(8)));
        Assert.True(File.Exists(Path.Combine(main, StorageFolder, systemId.ToString(), eventType.ToString(), "2026-12-01", recordId.ToString())));

        // Only one event type was posted, so exactly one last-saved time comes back for the shared
        // server id; it is compared in UTC.
        var times = await client.GetJsonAsync($"/api/v1/settings/{systemId}/last-saved-events-time/{Api.ServerId}");
        var time = Assert.Single(times.EnumerateArray());
        Assert.Equal(eventType, time.GetProperty("eventTypeId").GetGuid());
        Assert.Equal(Day.AddHours(10), time.GetProperty("eventTime").GetDateTime().ToUniversalTime());
    }

    [Fact]
    public async Task WithOnlyAReservedDriveEventsAndFramesGoThere()
    {
        var systemId = Guid.NewGuid();
        string reserved = _service.MountDrive();
        using var client = _service.CreateClient();
        // Role 3 is Reserved; with no Main or Duplicate drive, the event and its frame are still
        // stored on this drive.
        Assert.Equal(HttpStatusCode.OK, (await client.AssignRolesAsync(systemId, (reserved, 3))).StatusCode);

        var eventType = Guid.NewGuid();
        var response = await client.PostEventsAsync(systemId, Api.Event(eventType, Day, new { speed = 1 }, frame: new byte[] { 9 }));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(1, await CountStoredEventsAsync(client, systemId, reserved));
        Assert.Single(Directory.GetFiles(Path.Combine(reserved, StorageFolder, systemId.ToString(), eventType.ToString(), "2026-12-01")));
    }

    [Fact]
    public async Task AddingEventsRefusesAnEmptyListAnEventWithoutCoreEventAndFramesWithoutADrive()
    {
        using var client = _service.CreateClient();
        var systemId = Guid.NewGuid();

        // An empty array is refused with 400 and a plain-text message.
        var empty = await client.PostEventsAsync(systemId);
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal("Events list is empty", await empty.Content.ReadAsStringAsync());

        // The second event's CoreEventWithEventParams is an array, not an object; the message
        // names it as event 1, so indexes count from zero.
        var notAnObject = new { EventId = Guid.NewGuid(), Timestamp = Day, CoreEventWithEventParams = new[] { 1 } };
        var bad = await client.PostEventsAsync(systemId, Api.Event(Guid.NewGuid(), Day, new { }), notAnObject);
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Equal("Event 1 must contain core event object", await bad.Content.ReadAsStringAsync());

        // The system has no drive with a role, so saving the frame fails, and the response is 500
        // with a JSON message rather than 400.
        var noDrive = await client.PostEventsAsync(systemId, Api.Event(Guid.NewGuid(), Day, new { }, frame: new byte[] { 1 }));
        Assert.Equal(HttpStatusCode.InternalServerError, noDrive.StatusCode);
        Assert.Equal("{\"Message\":\"Failed to save event frame\"}", await noDrive.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AllEventsComeOnceOldestFirst()
    {
        var (systemId, _, _, client) = await NewSystemWithMainAndDuplicateAsync();
        var eventType = Guid.NewGuid();
        // Two posts, the first out of order. The listing must return all three events once each,
        // oldest first, even though Main and Duplicate each hold a copy.
        await client.PostEventsAsync(systemId, Api.Event(eventType, Day.AddHours(2), new { n = 2 }), Api.Event(eventType, Day.AddHours(1), new { n = 1 }));
        await client.PostEventsAsync(systemId, Api.Event(eventType, Day.AddHours(3), new { n = 3 }));

        var events = await client.GetJsonAsync($"/api/v1/events/{systemId}");

        Assert.Equal(new[] { 1, 2, 3 }, events.EnumerateArray().Select(ev =>
            ev.GetProperty("coreEvent").GetProperty("coreevent").GetProperty("rawevent").GetProperty("n").GetInt32()));
        Assert.All(events.EnumerateArray(), ev => Assert.Equal(eventType, ev.GetProperty("eventId").GetGuid()));
    }

    [Fact]
    public async Task EventsStayReadableWhileAPatchRebuildsTheDatabaseList()
    {
        var systemId = Guid.NewGuid();
        string main = _service.MountDrive();
        using var client = _service.CreateClient();
        Assert.Equal(HttpStatusCode.OK, (await client.AssignRolesAsync(systemId, (main, 1))).StatusCode);
        await client.PostEventsAsync(systemId, Api.Event(Guid.NewGuid(), Day, new { n = 1 }));

        // Twenty PATCHes reassigning the same Main role run in the background while three readers
        // list events until the PATCHes finish. Every read must return 200 with exactly the one
        // stored event.
        var patching = Task.Run(async () =>
        {
            for (var patch = 0; patch < 20; patch++)
                await client.AssignRolesAsync(systemId, (main, 1));
        });
        async Task<List<int>> ReadWhilePatchingAsync()
        {
            var counts = new List<int>();
            while (!patching.IsCompleted)
                counts.Add((await client.GetJsonAsync($"/api/v1/events/{systemId}")).GetArrayLength());
            return counts;
        }
        var reads = await Task.WhenAll(ReadWhilePatchingAsync(), ReadWhilePatchingAsync(), ReadWhilePatchingAsync());
        await patching;

        Assert.All(reads.SelectMany(counts => counts), count => Assert.Equal(1, count));
    }

    /// <summary>
    /// Sets a default window covering the whole test day and a limit of 100 unless the filter
    /// already has them, then returns the n values of the results in the order the service gave.
    /// </summary>
    private static async Task<int[]> SearchAsync(HttpClient client, Guid systemId, Dictionary<string, object> filter)
    {
        filter.TryAdd("StartTime", Day);
        filter.TryAdd("FinishTime", Day.AddDays(1));
        filter.TryAdd("Limit", 100);
        var response = await client.PostAsync($"/api/v1/events/{systemId}/search", Api.Json(filter));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var events = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        return events.EnumerateArray().Select(ev =>
            ev.GetProperty("coreEvent").GetProperty("coreevent").GetProperty("rawevent").GetProperty("n").GetInt32()).ToArray();
    }

    [Fact]
    public async Task SearchFiltersNarrowAndOrderTheEvents()
    {
        var (systemId, _, _, client) = await NewSystemWithMainAndDuplicateAsync();
        Guid typeA = Guid.NewGuid(), typeB = Guid.NewGuid(), channel = Guid.NewGuid(), initiator = Guid.NewGuid();
        // n=4 falls exactly on the next midnight and n=5 a day later, so the default window of Day
        // to Day+1 returns 1 to 4: FinishTime is inclusive.
        await client.PostEventsAsync(systemId,
            Api.Event(typeA, Day.AddHours(1), new { n = 1 }, frame: new byte[] { 1 }, channel: channel),
            Api.Event(typeA, Day.AddHours(2), new { n = 2 }, initiator: initiator, initiatorType: 5),
            Api.Event(typeB, Day.AddHours(3), new { n = 3 }, category: 2),
            Api.Event(typeB, Day.AddDays(1), new { n = 4 }),
            Api.Event(typeB, Day.AddDays(2), new { n = 5 }));

        Assert.Equal(new[] { 1, 2, 3, 4 }, await SearchAsync(client, systemId, new()));
        // SortOrder 1 gives newest first, and Limit 3 keeps the first three of that order: 4, 3,
        // 2.
        Assert.Equal(new[] { 4, 3, 2 }, await SearchAsync(client, systemId, new() { ["SortOrder"] = 1, ["Limit"] = 3 }));
        // Both ends of the window are inclusive, so the events at exactly 02:00 and 03:00 are
        // returned.
        Assert.Equal(new[] { 2, 3 }, await SearchAsync(client, systemId, new() { ["StartTime"] = Day.AddHours(2), ["FinishTime"] = Day.AddHours(3) }));
        // Each remaining filter narrows on one property of the posted events; OnlyWithFrame keeps
        // only n=1, the one event sent with a frame.
        Assert.Equal(new[] { 1, 2 }, await SearchAsync(client, systemId, new() { ["SelectedEventTypeIds"] = new[] { typeA } }));
        Assert.Equal(new[] { 1 }, await SearchAsync(client, systemId, new() { ["SelectedChannels"] = new[] { channel } }));
        Assert.Equal(new[] { 2 }, await SearchAsync(client, systemId, new() { ["SelectedInitiators"] = new[] { initiator } }));
        Assert.Equal(new[] { 2 }, await SearchAsync(client, systemId, new() { ["SelectedInitiatorTypes"] = new[] { 5 } }));
        Assert.Equal(new[] { 3 }, await SearchAsync(client, systemId, new() { ["SelectedCategories"] = new[] { 2 } }));
        Assert.Equal(new[] { 1 }, await SearchAsync(client, systemId, new() { ["OnlyWithFrame"] = true }));
    }

    [Fact]
    public async Task EveryComparisonTypeTranslatesAndGroupsAreAndedWhileItemsAreOred()
    {
        var (systemId, _, _, client) = await NewSystemWithMainAndDuplicateAsync();
        var type = Guid.NewGuid();
        await client.PostEventsAsync(systemId,
            Api.Event(type, Day.AddHours(1), new { n = 1, speed = 10, plate = "AB123" }),
            Api.Event(type, Day.AddHours(2), new { n = 2, speed = 20, plate = "CD456" }),
            Api.Event(type, Day.AddHours(3), new { n = 3, speed = 30, plate = "ab789" }));

        // Item builds one comparison on a raw-event field; Query sends the groups as Comparisons,
        // where items within a group are ORed and groups are ANDed, as the last two checks show.
        object Item(string column, object data, int comparison) => new { ColumnName = column, Data = data, DbDataComparisonType = comparison };
        Task<int[]> Query(params object[][] groups) => SearchAsync(client, systemId, new() { ["QueryOptions"] = new { Comparisons = groups } });

        // Against 20, with speeds 10, 20 and 30, types 0 to 3 act as greater than, greater or
        // equal, less than, and less or equal.
        Assert.Equal(new[] { 3 }, await Query(new[] { Item("speed", 20, 0) }));
        Assert.Equal(new[] { 2, 3 }, await Query(new[] { Item("speed", 20, 1) }));
        Assert.Equal(new[] { 1 }, await Query(new[] { Item("speed", 20, 2) }));
        Assert.Equal(new[] { 1, 2 }, await Query(new[] { Item("speed", 20, 3) }));
        // Type 4 is equality and 5 inequality on text; 6 takes a pattern with % wildcards, so %B1%
        // matches only AB123.
        Assert.Equal(new[] { 2 }, await Query(new[] { Item("plate", "CD456", 4) }));
        Assert.Equal(new[] { 1, 3 }, await Query(new[] { Item("plate", "CD456", 5) }));
        Assert.Equal(new[] { 1 }, await Query(new[] { Item("plate", "%B1%", 6) }));
        // Type 7 takes a range as a JSON tuple with Item1 and Item2; 20 to 30 keeps n=2 and n=3,
        // so both bounds are inclusive.
        Assert.Equal(new[] { 2, 3 }, await Query(new[] { Item("speed", "{\"Item1\":20,\"Item2\":30}", 7) }));
        // Type 8 matches regardless of case: Ab matches AB123 and ab789 but not CD456.
        Assert.Equal(new[] { 1, 3 }, await Query(new[] { Item("plate", "Ab", 8) }));
        // Two items in one group are ORed: speed at most 10 or above 25 gives n=1 and n=3.
        Assert.Equal(new[] { 1, 3 }, await Query(new[] { Item("speed", 10, 3), Item("speed", 25, 0) }));
        // Two groups are ANDed: plate matching ab (n=1 and 3) and speed above 20 (n=3) leave only
        // n=3.
        Assert.Equal(new[] { 3 }, await Query(new[] { Item("plate", "ab", 8) }, new[] { Item("speed", 20, 0) }));
    }

    [Fact]
    public async Task FrameIsFoundByEventChannelAndTimeEvenWithoutTheMainCopy()
    {
        var (systemId, main, _, client) = await NewSystemWithMainAndDuplicateAsync();
        Guid type = Guid.NewGuid(), channel = Guid.NewGuid();
        // Both events share a type and channel, and only the 01:00 event has a frame. The frame
        // comes back as a base64 JSON string; the 02:00 event with no frame and a time with no
        // event both give 404.
        await client.PostEventsAsync(systemId,
            Api.Event(type, Day.AddHours(1), new { n = 1 }, frame: new byte[] { 7, 8 }, channel: channel),
            Api.Event(type, Day.AddHours(2), new { n = 2 }, channel: channel));
        // The time is sent in UTC with a Z suffix, to the second.
        string FrameUrl(DateTime time) => $"/api/v1/events/{systemId}/frame?eventId={type}&channelId={channel}&eventTime={time:yyyy-MM-ddTHH:mm:ssZ}";

        Assert.Equal(new byte[] { 7, 8 }, (await client.GetJsonAsync(FrameUrl(Day.AddHours(1)))).GetBytesFromBase64());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(FrameUrl(Day.AddHours(2)))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(FrameUrl(Day.AddHours(3)))).StatusCode);

        // Deleting Main's frame folder for the system leaves only the Duplicate copy, which must
        // still be found.
        Directory.Delete(Path.Combine(main, StorageFolder, systemId.ToString()), true);
        Assert.Equal(new byte[] { 7, 8 }, (await client.GetJsonAsync(FrameUrl(Day.AddHours(1)))).GetBytesFromBase64());
    }
}
