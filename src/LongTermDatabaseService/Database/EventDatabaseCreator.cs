/*
 * Makes sure a per-drive PostgreSQL database exists, placed in a tablespace stored on that drive.
 * TryCreateDatabaseIfNeededAsync derives the tablespace name and directory from the drive, then
 * checks for and creates the tablespace before the database, because the database is created
 * inside it. Each server call opens its own short connection using the admin connection string
 * built once in the constructor. Any failure is logged and reported to the caller as false.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Npgsql;
using Services.Common.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LongTermDatabaseService.Database {
    internal class EventDatabaseCreator {
        private readonly IConfiguration _configuration;
        private readonly string _adminConnectionString;
        private readonly ILogger _logger;
        private readonly IProcessService _processService;

        public EventDatabaseCreator(IConfiguration configuration, IProcessService processService, ILogger logger) {
            _configuration = configuration;
            _logger = logger;
            _processService = processService;

            // The configured string carries a {0} placeholder for the database name. Filling it
            // with "postgres" connects to the postgres database, where tablespaces and databases
            // can be created and the catalogs queried.
            string connectionStringWithDbPlaceholder = _configuration.GetConnectionString("ConnectionStringWithDatabasePlaceholder");
            _adminConnectionString = string.Format(connectionStringWithDbPlaceholder, "postgres");
        }

        public async Task<bool> TryCreateDatabaseIfNeededAsync(DriveModel driveConfig, string databaseName) {
            try {
                string productBrand = _configuration.GetValue<string>("Application:Brand");
                string productName = _configuration.GetValue<string>("Application:AppName");

                // Format N writes the drive Id as 32 hex digits without hyphens, so each drive
                // gets its own tablespace name, e.g. tablespace_event_drive_ followed by those
                // digits.
                string tablespaceName = $"tablespace_event_drive_{driveConfig.Id:N}";
                // Brand and AppName are joined with no separator. For example, MountPoint /mnt/d1,
                // Brand "Brand" and AppName "App" give /mnt/d1/BrandApp/db/<SystemId>.
                string tablespaceDirRelative = Path.Combine(driveConfig.MountPoint, productBrand+productName, "db", driveConfig.SystemId.ToString());
                // GetFullPath makes the path absolute, which PostgreSQL requires for a tablespace
                // LOCATION.
                string tablespaceDirectory = Path.GetFullPath(tablespaceDirRelative);

                bool tablespaceExists = await TablespaceExistsAsync(tablespaceDirectory, tablespaceName);
                if (!tablespaceExists) {
                    await CreateTablespaceAsync(tablespaceDirectory, tablespaceName);
                }

                // This runs only after the tablespace step, because CreateDatabaseAsync names that
                // tablespace.
                bool databaseExists = await DatabaseExistsAsync(databaseName);
                if (!databaseExists) {
                    await CreateDatabaseAsync(databaseName, tablespaceName);
                }

                return true;
            } catch (Exception ex) {
                _logger.LogError(ex, "Database ( name - " + databaseName + ") creating error (6626E8CD-5A78-4DC3-8B27-F2E31279BF37)");
                return false;
            }
        }

        private async Task CreateTablespaceAsync(string tablespaceDirectory, string tablespaceName) {
            // CREATE TABLESPACE needs the directory to exist already.
            if (!Directory.Exists(tablespaceDirectory)) {
                Directory.CreateDirectory(tablespaceDirectory);
            }

            // PostgreSQL rejects a tablespace location it does not own, so on Linux the directory
            // tree is first handed to the postgres user.
            if (OperatingSystem.IsLinux()) {
                ChangeDirectoryOwner(tablespaceDirectory, "postgres");
            }

            await using var connection = new NpgsqlConnection(_adminConnectionString);
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            // DDL takes no bound parameters. The name is therefore quoted with QuoteIdentifier,
            // and the path is embedded as a string literal with its single quotes doubled.
            command.CommandText = $"CREATE TABLESPACE {QuoteIdentifier(tablespaceName)} LOCATION '{tablespaceDirectory.Replace("'", "''")}'";
            await command.ExecuteNonQueryAsync();
            await connection.CloseAsync();
        }

        private async Task CreateDatabaseAsync(string databaseName, string tablespaceName) {
            await using var connection = new NpgsqlConnection(_adminConnectionString);
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            // The new database gets the drive's tablespace as its default, so its tables are
            // stored on that drive.
            command.CommandText = "CREATE DATABASE " + QuoteIdentifier(databaseName) + " TABLESPACE = " + QuoteIdentifier(tablespaceName);
            await command.ExecuteNonQueryAsync();
            await connection.CloseAsync();
        }

        private async Task<bool> DatabaseExistsAsync(string databaseName) {
            await using var connection = new NpgsqlConnection(_adminConnectionString);
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT datname FROM pg_catalog.pg_database WHERE pg_database.datname = @databaseName";
            command.Parameters.AddWithValue("databaseName", databaseName);
            await using var dataReader = await command.ExecuteReaderAsync();
            // HasRows is true when at least one catalog row matches the name exactly.
            bool databaseExists = dataReader.HasRows;
            await dataReader.CloseAsync();
            return databaseExists;
        }

        private async Task<bool> TablespaceExistsAsync(string tablespaceDirectory, string tablespaceName) {
            // A missing or empty directory counts as no tablespace without asking the server,
            // which makes the caller run CreateTablespaceAsync.
            bool directoryExists = Directory.Exists(tablespaceDirectory);
            if (!directoryExists) {
                return false;
            }

            DirectoryInfo dir = new DirectoryInfo(tablespaceDirectory);
            bool directoryIsEmpty = !dir.GetFileSystemInfos().Any();
            if (directoryIsEmpty) {
                return false;
            }

            await using var connection = new NpgsqlConnection(_adminConnectionString);
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT spcname FROM pg_tablespace WHERE pg_tablespace.spcname = @tablespaceName";
            command.Parameters.AddWithValue("tablespaceName", tablespaceName);
            await using var dataReader = await command.ExecuteReaderAsync();
            bool tablespaceExists = dataReader.HasRows;
            await dataReader.CloseAsync();
            return tablespaceExists;
        }

        private void ChangeDirectoryOwner(string databaseDirectoryName, string ownerName) {
            string owner = ownerName + ":" + ownerName;
            // Produces arguments of the form -R postgres:postgres "<dir>", changing the owner of
            // the directory and everything already inside it.
            string arguments = "-R " + owner + " \"" + databaseDirectoryName + "\"";
            _processService.LaunchProcessSilently("chown", arguments, 2000, out _);
        }

        private static string QuoteIdentifier(string identifier) {
            // Wraps the name in double quotes and doubles any quote inside it; e.g. a"b becomes
            // "a""b".
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
