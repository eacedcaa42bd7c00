/*
 * Starts the built service as a process (Program hands any argument to the service manager, so
 * its settings come from environment variables) on its own settings database and port, sets the
 * root password, and removes the process, databases, tablespaces and bind mounts it made.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using Services.Common;

namespace LongTermDatabaseService.Tests;

public sealed class ServiceFixture : IDisposable
{
    /// <summary>
    /// The constructor writes this password's SHA-256 hash for root, and CreateClient sends it by
    /// default.
    /// </summary>
    public const string RootPassword = "Test-password1";
    /// <summary>
    /// Without pooling, each Scalar call opens and closes its own connection to the local
    /// PostgreSQL server.
    /// </summary>
    private const string ServerConnection = "Host=localhost;Port=5432;Username=postgres;Password=postgres;Pooling=false";

    /// <summary>
    /// A new name for each fixture, used for the service's settings database and for its logs
    /// folder.
    /// </summary>
    private readonly string _settingsDatabase = "ltdb_test_" + Guid.NewGuid().ToString("N");
    public string SettingsDatabase => _settingsDatabase;
    /// <summary>
    /// Targets of MountDrive still mounted, which Dispose unmounts.
    /// </summary>
    private readonly List<string> _mounts = new();
    private Process _process;

    /// <summary>
    /// Changes on every Start because a new free port is taken, so clients made before a restart
    /// keep the old address.
    /// </summary>
    public string BaseUrl { get; private set; }
    public string Output => _output.ToString();
    /// <summary>
    /// Collects standard output and error across all starts, under a lock because the handlers run
    /// on other threads.
    /// </summary>
    private readonly StringBuilder _output = new();

    /// <summary>
    /// The hash update runs only after Start has seen ping answer, against the database the service
    /// was given.
    /// </summary>
    public ServiceFixture()
    {
        Start();
        Execute(_settingsDatabase, "UPDATE users SET password_hash = @hash WHERE user_name = 'root'",
            ("hash", StringHasher.GetSha256Hash(RootPassword)));
    }

    /// <summary>
    /// Starts the service, with extra environment variables, and waits until it answers ping.
    /// </summary>
    public void Start(params (string Name, string Value)[] environment)
    {
        var port = FreePort();
        BaseUrl = $"http://127.0.0.1:{port}";
        // Swaps the test project's path for the service project's path inside the build output
        // path, so both need the same layout below them.
        string serviceDirectory = AppContext.BaseDirectory.Replace(
            Path.Combine("tests", "LongTermDatabaseService.Tests"), Path.Combine("src", "LongTermDatabaseService"));
        var startInfo = new ProcessStartInfo("dotnet", Path.Combine(serviceDirectory, "LongTermDatabaseService.dll"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = serviceDirectory,
        };
        // Double underscores in these names map to nested configuration keys, overriding the
        // service's settings files.
        startInfo.Environment["Network__Endpoints__Http__Url"] = BaseUrl;
        startInfo.Environment["ConnectionStrings__DefaultConnectionString"] = $"{ServerConnection};Database={_settingsDatabase}";
        startInfo.Environment["LogsFolder"] = Path.Combine(Path.GetTempPath(), _settingsDatabase);
        // Extra variables are applied last, so they can override the ones set above.
        foreach (var (name, value) in environment)
        {
            startInfo.Environment[name] = value;
        }

        _process = Process.Start(startInfo)!;
        // Handlers are attached before reading begins, so no line is missed.
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var client = new HttpClient();
        // Up to 120 tries; the thread sleeps half a second only when the request throws (wrapped
        // by Result), so with the service refusing connections the wait is about a minute.
        for (var attempt = 0; attempt < 120; attempt++)
        {
            try
            {
                if (client.GetAsync(BaseUrl + "/api/v1/ping").Result.StatusCode == HttpStatusCode.OK) return;
            }
            catch (AggregateException)
            {
                Thread.Sleep(500);
            }
        }

        // The captured output is included to show why the start failed.
        throw new InvalidOperationException("The service did not start:\n" + Output);
    }

    public void Stop()
    {
        // Does nothing if no process was started or it has already exited; Kill(true) ends its
        // child processes too.
        if (_process is { HasExited: false })
        {
            _process.Kill(true);
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// A null password gives a client with no credentials.
    /// </summary>
    public HttpClient CreateClient(string password = RootPassword)
    {
        var client = new HttpClient { BaseAddress = new Uri(BaseUrl) };
        if (password != null)
        {
            // Basic credentials are root:password in UTF-8, Base64 encoded.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + password));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
        }

        return client;
    }

    /// <summary>
    /// Bind-mounts a new folder, which the service then sees as a drive; undone on dispose.
    /// </summary>
    public string MountDrive()
    {
        // The ltdb-test- prefix is what Dispose matches in the drives table.
        string name = "ltdb-test-" + Guid.NewGuid().ToString("N")[..8];
        string source = Path.Combine("/srv", name), target = Path.Combine("/mnt", name);
        Directory.CreateDirectory(source);
        Directory.CreateDirectory(target);
        // Run throws if mount fails, so a failed mount is never recorded.
        Run("mount", $"--bind {source} {target}");
        _mounts.Add(target);
        return target;
    }

    /// <summary>
    /// Unmounts first, then removes the now empty target and the source folder with its contents.
    /// </summary>
    public void UnmountDrive(string target)
    {
        Run("umount", target);
        Directory.Delete(target);
        Directory.Delete(Path.Combine("/srv", Path.GetFileName(target)), true);
        _mounts.Remove(target);
    }

    /// <summary>
    /// Opens a connection to the named database for this one call, binds the parameters by name and
    /// returns the first column of the first row.
    /// </summary>
    public object Scalar(string database, string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new NpgsqlConnection($"{ServerConnection};Database={database}");
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Same as Scalar with the result dropped.
    /// </summary>
    public void Execute(string database, string sql, params (string Name, object Value)[] parameters) =>
        Scalar(database, sql, parameters);

    public void Dispose()
    {
        // Stops the service before its databases are dropped.
        Stop();
        // The event databases and tablespaces of the test drives go before the drives themselves.
        var drives = new List<(Guid, Guid)>();
        using (var connection = new NpgsqlConnection($"{ServerConnection};Database={_settingsDatabase}"))
        {
            connection.Open();
            // Only drives under the test mount prefix are cleaned up.
            using var command = new NpgsqlCommand("SELECT id, system_id FROM drives WHERE mount_point LIKE '/mnt/ltdb-test-%'", connection);
            using var reader = command.ExecuteReader();
            while (reader.Read()) drives.Add((reader.GetGuid(0), reader.GetGuid(1)));
        }

        foreach (var (driveId, systemId) in drives)
        {
            // Each drive and system pair has its own event database, named by the service's own
            // helper.
            string database = Database.EventDatabaseUtils.GetShortDatabaseName(driveId, systemId);
            Execute("postgres", $"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)");
        }

        // A drive can appear for several systems but has one tablespace, so each drive id is
        // dropped only once.
        foreach (var (driveId, _) in drives.DistinctBy(drive => drive.Item1))
        {
            Execute("postgres", $"DROP TABLESPACE IF EXISTS tablespace_event_drive_{driveId:N}");
        }

        // The settings database goes last, after the drive list has been read from it.
        Execute("postgres", $"DROP DATABASE IF EXISTS \"{_settingsDatabase}\" WITH (FORCE)");
        // Iterates over a copy because UnmountDrive removes each target from _mounts.
        foreach (var mount in _mounts.ToList()) UnmountDrive(mount);
    }

    private static void Run(string fileName, string arguments)
    {
        using var process = Process.Start(fileName, arguments)!;
        process.WaitForExit();
        if (process.ExitCode != 0) throw new InvalidOperationException($"{fileName} {arguments} failed");
    }

    /// <summary>
    /// Port 0 lets the operating system pick a free port, which is released again for the service
    /// to bind.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// Every class in the Service collection shares one ServiceFixture, and xUnit does not run tests of
/// one collection in parallel, so Stop and Start in one test do not disturb another.
/// </summary>
[CollectionDefinition("Service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}
