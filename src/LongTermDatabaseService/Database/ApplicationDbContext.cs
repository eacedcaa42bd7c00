/*
 * EF Core context for the system settings database, exposing tables for users, drives, the sync
 * schedule, event storage settings, last saved event times and notification settings. Every time a
 * context is constructed it applies pending migrations, so the schema is current before the first
 * query, and a migration failure throws from the constructor. Building the model seeds one user
 * record.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;
using Services.Common;
using Services.Common.DateTimeTools;
using Services.Common.Notifications.Email;
using System.ComponentModel.DataAnnotations.Schema;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Класс контекста системной ДБ
    /// </summary>
    internal class ApplicationDbContext : DbContext
    {
        /// <summary>
        /// Таблица пользователей
        /// </summary>
        public DbSet<UserModel> Users { get; init; }

        /// <summary>
        /// Таблица дисков
        /// </summary>
        public DbSet<DriveModel> Drives { get; init; }

        /// <summary>
        /// Таблица расписания
        /// </summary>
        public DbSet<ScheduleModel> Schedule { get; init; }

        /// <summary>
        /// Таблица настроек сохранения событий
        /// </summary>
        public DbSet<EventStorageSettingsModel> EventStorageSettings { get; init; }

        /// <summary>
        /// Таблица времени последних сохраненных событий
        /// </summary>
        public DbSet<LastSavedEventTimeModel> LastSavedEventsTime { get; init; }

        /// <summary>
        /// Таблица настроек уведомлений
        /// </summary>
        public DbSet<NotificationSettingsModel> NotificationSettings { get; init; }

        /// <inheritdoc cref="ApplicationDbContext"/>
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) => Database.Migrate();

        /// <summary>
        /// Событие создания модели
        /// </summary>
        /// <remarks>
        /// Добавляет root пользователя
        /// </remarks>
        /// <param name="modelBuilder">сборщик модели</param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The seeded user has a fixed Id of 1 and a precomputed PasswordHash. Changing any of
            // these values changes the seed data, and EF Core then needs a new migration to update
            // the stored row.
            var defaultUser = new UserModel
            {
                Id = 1,
                UserName = "root",
                PasswordHash = "e3b021cf675f0899c37facfd21ee4521f41936ef885fcc8988be15649731e707"
            };
            // HasData needs the explicit key set above. EF Core writes the seeded row through
            // migrations, so the Migrate call in the constructor is what puts it in the table.
            modelBuilder.Entity<UserModel>().HasData(defaultUser);
        }
    }
}
