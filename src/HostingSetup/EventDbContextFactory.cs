/*
 * Builds an EventDbContext for a named PostgreSQL database by inserting the name into a configured
 * connection-string template, and reports failure as a false flag with a null context plus a
 * logged error instead of throwing.
 */
using System;
using EventDatabase;
using EFCore.NamingConventions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace HostingSetup
{
    internal class EventDbContextFactory
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<EventDbContextFactory> _logger;
        public EventDbContextFactory(IConfiguration configuration, ILogger<EventDbContextFactory> logger) 
        {
            _configuration = configuration;
            _logger = logger;
        }

        public (bool success, EventDbContext? context) TryCreateContext(DatabaseInfo databaseInfo)
        {
            string databaseName = databaseInfo.GetDatabaseName();
            try
            {
                // The null-forgiving operator only silences the warning; a missing key makes
                // string.Format below throw, and the catch handles it.
                string connectionStringWithDatabasePlaceholder = _configuration.GetConnectionString("ConnectionStringWithDatabasePlaceholder")!;
                // The template's {0} receives the database name; stray braces raise
                // FormatException, which is caught below.
                string connectionString = string.Format(connectionStringWithDatabasePlaceholder, databaseName);

                DbContextOptionsBuilder<EventDbContext> optionsBuilder = new DbContextOptionsBuilder<EventDbContext>();
                optionsBuilder.UseNpgsql(connectionString);
                // Maps property names to snake_case columns, so EventDate becomes event_date.
                optionsBuilder.UseSnakeCaseNamingConvention();

                EventDbContext dbContext = new EventDbContext(optionsBuilder.Options);
                
                // The caller owns the returned context and must dispose it.
                return (true, dbContext);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error creating context for database - " + databaseName + " (EE5F3D2F-2380-461F-849A-DE080F599624)");
                return (false, null);
            }
        }
    }
}
