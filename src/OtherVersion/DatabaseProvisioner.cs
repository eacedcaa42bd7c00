/*
 * Creates a PostgreSQL tablespace and database for a drive. The tablespace lives in a per-drive
 * directory under the drive's mount point. EnsureDriveDatabase is the entry point: it checks and
 * creates the tablespace first, then the database, so the tablespace already exists when CREATE
 * DATABASE names it. Every check and command opens its own connection with one connection string
 * aimed at the "postgres" database. Any exception along the way is logged and turned into a false
 * result instead of being thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LongTermDatabaseService.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Npgsql;
using Services.Common;
using Services.Common.Utils;

namespace OtherVersion
{
    internal class DatabaseProvisioner
    {
        private readonly IConfiguration configuration;
        private readonly string connectionString;
        private readonly ILogger logger;
        private readonly IProcessService commandRunner;

        public DatabaseProvisioner(IConfiguration configuration, IProcessService commandRunner, ILogger logger)
        {
            this.configuration = configuration;
            this.logger = logger;

            this.commandRunner = commandRunner;

            var placeholderConnectionString = configuration.GetConnectionString("ConnectionStringWithDatabasePlaceholder");
            // The configured string must contain a {0} placeholder; it is filled with "postgres",
            // so all commands run against that database rather than the one being created.
            connectionString = string.Format(placeholderConnectionString, "postgres");
        }

        public async Task<bool> EnsureDriveDatabase(DriveModel drive, string databaseName)
        {
            try
            {
                var brand = configuration.GetValue<string>("Application:Brand");
                var appName = configuration.GetValue<string>("Application:AppName");

                var tablespaceName = $"tablespace_event_drive_{drive.Id:N}";

                // The path is mount point / brand+appName / db / SystemId. A null mount point
                // makes Path.Combine throw, and the catch below turns that into false.
                var directoryPath = Path.Combine(drive.MountPoint!, brand + appName, "db", drive.SystemId.ToString());
                var directoryFullPath = Path.GetFullPath(directoryPath);

                // TablespaceExists reports false for a missing or empty directory even if the
                // catalog already has this name. CREATE TABLESPACE then fails, and the method
                // returns false.
                if (!await TablespaceExists(directoryFullPath, tablespaceName))
                {
                    await CreateTablespace(directoryFullPath, tablespaceName);
                }

                if (!await DatabaseExists(databaseName))
                {
                    await CreateDatabase(databaseName, tablespaceName);
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Database ( name - {databaseName}) creating error (6626E8CD-5A78-4DC3-8B27-F2E31279BF37)");

                return false;
            }
        }

        private async Task CreateTablespace(string directoryPath, string tablespaceName)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // PostgreSQL requires the server's OS user to own a tablespace location, so the new
            // directory is handed to "postgres" before the tablespace is created.
            if (OperatingSystem.IsLinux())
            {
                ChangeOwner(directoryPath, "postgres");
            }

            await using var conn = new NpgsqlConnection(connectionString);
            await conn.OpenAsync();
            await using var cmd = conn.CreateCommand();

            // Identifiers and the LOCATION literal cannot be bound as parameters here, so they are
            // escaped inline: double quotes for the name, doubled single quotes for the path.
            cmd.CommandText = $"CREATE TABLESPACE {QuoteIdentifier(tablespaceName)} LOCATION '{directoryPath.Replace("'", "''")}'";
            await cmd.ExecuteNonQueryAsync();

            await conn.CloseAsync();
        }

        private async Task CreateDatabase(string databaseName, string tablespaceName)
        {
            await using var conn = new NpgsqlConnection(connectionString);
            await conn.OpenAsync();
            await using var cmd = conn.CreateCommand();

            cmd.CommandText = "CREATE DATABASE " + QuoteIdentifier(databaseName) + " TABLESPACE = " + QuoteIdentifier(tablespaceName);
            await cmd.ExecuteNonQueryAsync();

            await conn.CloseAsync();
        }

        private async Task<bool> DatabaseExists(string databaseName)
        {
            await using var conn = new NpgsqlConnection(connectionString);
            await conn.OpenAsync();
            await using var cmd = conn.CreateCommand();

            cmd.CommandText = "SELECT datname FROM pg_catalog.pg_database WHERE pg_database.datname = @name";
            cmd.Parameters.AddWithValue("name", (object?)databaseName ?? DBNull.Value);
            // HasRows is true if the catalog holds a row with exactly this name. The reader is
            // closed before the connection is disposed.
            var reader = await cmd.ExecuteReaderAsync();
            var hasRows = reader.HasRows;
            await reader.CloseAsync();

            return hasRows;
        }

        private async Task<bool> TablespaceExists(string directoryPath, string tablespaceName)
        {
            if (!Directory.Exists(directoryPath))
            {
                return false;
            }

            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(directoryPath);
            // An existing but empty directory counts as having no tablespace, so the catalog is
            // queried only when the directory holds at least one entry.
            bool isEmpty = !di.GetFileSystemInfos().Any();

            if (isEmpty)
            {
                return false;
            }

            await using var conn = new NpgsqlConnection(connectionString);
            await conn.OpenAsync();
            await using var cmd = conn.CreateCommand();

            cmd.CommandText = "SELECT spcname FROM pg_tablespace WHERE pg_tablespace.spcname = @name";
            cmd.Parameters.AddWithValue("name", (object?)tablespaceName ?? DBNull.Value);
            var reader = await cmd.ExecuteReaderAsync();

            var hasRows = reader.HasRows;

            await reader.CloseAsync();

            return hasRows;
        }

        private void ChangeOwner(string directoryPath, string userName)
        {
            var owner = userName + ":" + userName;
            // Produces, for example, -R postgres:postgres "/mnt/x/db/7", changing ownership of the
            // whole tree. Embedded double quotes are backslash-escaped.
            var arguments = "-R " + owner + " \"" + directoryPath.Replace("\"", "\\\"") + "\"";
            // The exit result and output are discarded, so a failed chown surfaces only later, if
            // CREATE TABLESPACE rejects the directory.
            commandRunner.LaunchProcessSilently("chown", arguments, 2000, out _);
        }

        private static string QuoteIdentifier(string name)
        {
            // Embedded quotes are doubled, e.g. a"b becomes "a""b". A null name yields "", an
            // empty quoted identifier.
            return "\"" + name?.Replace("\"", "\"\"") + "\"";
        }
    }
}
