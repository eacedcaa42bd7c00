/*
 * Builds a context for a named event database on demand, outside dependency injection. The
 * database name is put into a configured connection string template, Npgsql and snake_case naming
 * are applied, and constructing the context migrates that database. Any exception in these steps
 * is logged and turned into a false flag with a null context, so callers must check the flag
 * before using it. The factory keeps no reference to the context it returns, so disposing it is
 * left to the caller.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Services.Common.Notifications.Email;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Класс фабрика создания контекстов событийных ДБ
    /// </summary>
    internal class EventDbContextFactory
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<EventDbContextFactory> _logger;

        /// <inheritdoc cref="EventDbContextFactory"/>
        public EventDbContextFactory(IConfiguration configuration, ILogger<EventDbContextFactory> logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Создает контекст соответствующий имени ДБ
        /// </summary>
        /// <param name="databaseInfo">информация ДБ</param>
        /// <returns>Кортеж из значения результата, и созданного контекста события</returns>
        public (bool, EventDbContext) TryCreateContext(EventDatabaseInfo databaseInfo)
        {
            var databaseName = databaseInfo.DatabaseName;
            try
            {
                string connectionStringWithDatabasePlaceholder = _configuration.GetConnectionString("ConnectionStringWithDatabasePlaceholder");
                // string.Format puts the name in place of {0}: a template ending "Database={0}"
                // with the name "events_a" gives "Database=events_a". A null template throws, and
                // the catch below handles it.
                string connectionString = string.Format(connectionStringWithDatabasePlaceholder, databaseName);

                var optionsBuilder = new DbContextOptionsBuilder<EventDbContext>();
                optionsBuilder.UseNpgsql(connectionString);
                optionsBuilder.UseSnakeCaseNamingConvention();

                // Construction runs Database.Migrate, so connection and migration errors surface
                // here and reach the catch.
                var eventDbContext = new EventDbContext(optionsBuilder.Options);
                return (true, eventDbContext);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error creating context for database - {databaseName} (EE5F3D2F-2380-461F-849A-DE080F599624)");
                return (false, null);
            }
        }
    }
}
