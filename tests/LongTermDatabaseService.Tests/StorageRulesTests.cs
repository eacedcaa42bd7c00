/*
 * Tests storage rules mostly in-process: EventRepository writes to Postgres databases chosen per
 * drive role, EventFrameStorage writes to temporary folders, and DrivesInfoProvider reads fake
 * findmnt output. Store failures are forced by dropping the events table or by pointing a mount at
 * a file. Every database and folder is made with a unique name and removed in finally, even when
 * an assertion fails.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.EventFrame;
using LongTermDatabaseService.Exceptions;
using LongTermDatabaseService.Models;
using LongTermDatabaseService.Services;
using LongTermDatabaseService.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Services.Common.Utils;

namespace LongTermDatabaseService.Tests;

[Collection("Service")]
public class StorageRulesTests
{
    private readonly ServiceFixture _service;

    public StorageRulesTests(ServiceFixture service)
    {
        _service = service;
    }

    /// <summary>
    /// Maps drive roles to database names and ignores the system id. A role with no database gives
    /// null, and every call opens a new context.
    /// </summary>
    private class ContextProvider : IEventDbContextProvider
    {
        public readonly Dictionary<DriveRole, string> Databases = new();

        public EventDbContext GetContextOrDefault(Guid systemId, DriveRole driveRole) =>
            Databases.TryGetValue(driveRole, out var database) ? Open(database) : null;

        public List<EventDbContext> GetContexts(Guid systemId) => Databases.Values.Select(Open).ToList();

        public static EventDbContext Open(string database) => new(new DbContextOptionsBuilder<EventDbContext>()
            .UseNpgsql($"Host=localhost;Username=postgres;Password=postgres;Pooling=false;Database={database}")
            .UseSnakeCaseNamingConvention().Options);
    }

    private static EventModel NewEvent() => new()
    {
        Id = Guid.NewGuid(),
        Timestamp = DateTime.UtcNow,
        JsonEvent = JsonDocument.Parse("{\"coreevent\":{}}"),
    };

    private static long Count(string database)
    {
        using var context = ContextProvider.Open(database);
        return context.Events.LongCount();
    }

    [Fact]
    public async Task EventRepositoryWritesMainAndDuplicateAndFallsBackToReservedOnlyWhenBothFail()
    {
        // A fresh GUID in each name keeps these databases apart from other runs.
        string main = "ltdb_unit_main_" + Guid.NewGuid().ToString("N"), duplicate = "ltdb_unit_dup_" + Guid.NewGuid().ToString("N"),
            reserved = "ltdb_unit_res_" + Guid.NewGuid().ToString("N");
        var provider = new ContextProvider();
        var repository = new EventRepository(provider, NullLogger<EventRepository>.Instance);
        try
        {
            // With no database for any role, saving has nowhere to go and throws
            // EventSavingException.
            await Assert.ThrowsAsync<EventSavingException>(() => repository.AddRangeAsync(Guid.Empty, new[] { NewEvent() }));

            provider.Databases[DriveRole.Main] = main;
            provider.Databases[DriveRole.Duplicate] = duplicate;
            provider.Databases[DriveRole.Reserved] = reserved;
            await repository.AddRangeAsync(Guid.Empty, new[] { NewEvent() });
            // Main and duplicate each get the event, and reserved stays empty while at least one
            // of them succeeds.
            Assert.Equal((1, 1, 0), (Count(main), Count(duplicate), Count(reserved)));

            // A store whose table is gone fails to save; the other still gets the batch.
            using (var context = ContextProvider.Open(main)) context.Database.ExecuteSqlRaw("DROP TABLE events");
            await repository.AddRangeAsync(Guid.Empty, new[] { NewEvent() });
            // Main now fails, yet duplicate reaches 2 and reserved stays at 0, so one working copy
            // is enough to avoid the fallback.
            Assert.Equal((2, 0), (Count(duplicate), Count(reserved)));

            using (var context = ContextProvider.Open(duplicate)) context.Database.ExecuteSqlRaw("DROP TABLE events");
            await repository.AddRangeAsync(Guid.Empty, new[] { NewEvent(), NewEvent() });
            // With both main and duplicate failing, the whole two-event batch goes to reserved.
            Assert.Equal(2, Count(reserved));
        }
        finally
        {
            // WITH (FORCE) drops a database even when connections to it are still open.
            foreach (var database in new[] { main, duplicate, reserved })
                _service.Execute("postgres", $"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)");
        }
    }

    [Fact]
    public async Task FrameStorageWritesMainAndDuplicateFallsBackToReservedAndReadsAnyCopy()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        string Folder(string name) => Directory.CreateDirectory(Path.Combine(root, name)).FullName;
        // A mount point under a file cannot hold folders, so writing there fails.
        string broken = Path.Combine(root, "file");
        File.WriteAllText(broken, "");
        // This recorder is the drive source for the storage, and each step below replaces its
        // Drives list.
        var drives = new RemovalAndNotificationRulesTests.Recorder();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Application:Brand"] = "B", ["Application:AppName"] = "A",
        }).Build();
        // Brand "B" and AppName "A" give the "BA" folder that FramePath expects.
        var storage = new EventFrameStorage(drives, configuration, NullLogger<EventFrameStorage>.Instance);
        var frame = new EventWithFrame { Id = Guid.NewGuid(), EventId = Guid.NewGuid(), Timestamp = new DateTime(2026, 1, 2), Frame = new byte[] { 5 } };
        var stored = new EventModel { Id = frame.Id, EventId = frame.EventId, Timestamp = frame.Timestamp };
        // The layout is mount, then BA, system id, event id, the date as yyyy-MM-dd, and the frame
        // id as the file name.
        string FramePath(string mount) => Path.Combine(mount, "BA", Guid.Empty.ToString(), frame.EventId.ToString(), "2026-01-02", frame.Id.ToString());
        Drive Drive(DriveRole role, string mount) => new() { DriveRole = role, MountPoint = mount };
        try
        {
            string main = Folder("main"), duplicate = Folder("duplicate"), reserved = Folder("reserved");
            drives.Drives = new() { Drive(DriveRole.Main, main), Drive(DriveRole.Duplicate, duplicate), Drive(DriveRole.Reserved, reserved) };
            await storage.SaveAsync(Guid.Empty, frame);
            // The frame goes to main and duplicate, and reserved is left alone while both writes
            // succeed.
            Assert.Equal((true, true, false), (File.Exists(FramePath(main)), File.Exists(FramePath(duplicate)), File.Exists(FramePath(reserved))));

            File.Delete(FramePath(main));
            // With the main copy deleted, the read still returns the bytes from the duplicate.
            Assert.Equal(new byte[] { 5 }, await storage.GetOrDefaultAsync(Guid.Empty, stored));

            string fallback = Folder("fallback");
            // With a broken main and no duplicate, the frame goes to reserved.
            drives.Drives = new() { Drive(DriveRole.Main, broken), Drive(DriveRole.Reserved, fallback) };
            await storage.SaveAsync(Guid.Empty, frame);
            Assert.True(File.Exists(FramePath(fallback)));

            drives.Drives = new() { Drive(DriveRole.Main, broken), Drive(DriveRole.Duplicate, broken), Drive(DriveRole.Reserved, broken) };
            // When every drive fails, saving throws; the read then finds no copy on the listed
            // drives and returns null.
            await Assert.ThrowsAsync<EventSavingException>(() => storage.SaveAsync(Guid.Empty, frame));
            Assert.Null(await storage.GetOrDefaultAsync(Guid.Empty, stored));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void ShortDatabaseNameIsALowerCaseIdentifierThatDependsOnDriveAndSystem()
    {
        Guid drive = Guid.NewGuid(), system = Guid.NewGuid();
        string name = EventDatabaseUtils.GetShortDatabaseName(drive, system);

        // The name must be a lowercase identifier with a fixed prefix and 30 to 44 letters or
        // digits.
        Assert.Matches(new Regex("^event_db_[a-z0-9]{30,44}$"), name);
        Assert.Equal(name, EventDatabaseUtils.GetShortDatabaseName(drive, system));
        // Swapping the two ids changes the name, so the order of the arguments matters.
        Assert.NotEqual(name, EventDatabaseUtils.GetShortDatabaseName(system, drive));
    }

    /// <summary>
    /// Checks that the call is "findmnt -P" and returns the given output as if the process had
    /// printed it.
    /// </summary>
    private class FindmntOutput(string output) : IProcessService
    {
        public bool LaunchProcessSilently(string fileName, string arguments, int timeoutMs, out string result)
        {
            Assert.Equal(("findmnt", "-P"), (fileName, arguments));
            result = output;
            return true;
        }
    }

    [Fact]
    public void DrivesAreMountsWithADeviceSourceAndAnAllowedFileSystemButNotRootOrLoop()
    {
        string mount = _service.MountDrive();
        // Builds one findmnt -P line from the arguments, with the fixture's mount as target unless
        // one is given, and returns the names of the drives accepted.
        string[] Drives(string source, string fsType, string target = null) =>
            new DrivesInfoProvider(new FindmntOutput($"TARGET=\"{target ?? mount}\" SOURCE=\"{source}\" FSTYPE=\"{fsType}\" OPTIONS=\"rw\"\n"))
                .GetAvailableDrives().Select(drive => drive.Name).ToArray();

        // A source with a bracketed subpath after the device is still accepted.
        Assert.Equal(new[] { mount }, Drives("/dev/vda[/srv/x]", "ext4"));
        Assert.Equal(new[] { mount }, Drives("/dev/sdb1", "btrfs"));
        // Loop devices are excluded even with an allowed file system.
        Assert.Empty(Drives("/dev/loop3", "ext4"));
        // tmpfs is not an allowed file system, so a real device source is not enough.
        Assert.Empty(Drives("/dev/sdb1", "tmpfs"));
        // A source that does not start with /dev, such as a network export, is excluded.
        Assert.Empty(Drives("server:/export", "ext4"));
        // The root mount is excluded even with a device source and ext4.
        Assert.Empty(Drives("/dev/vda", "ext4", "/"));
    }
}
