using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using System.Linq.Expressions;
using System.Text.Json;
using Services.Common.DateTimeTools;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Класс контекста событийной ДБ
    /// </summary>
    internal class EventDbContext : DbContext
    {
        /// <summary>
        /// Таблица событий
        /// </summary>
        public DbSet<EventModel> Events { get; init; }

        /// <inheritdoc cref="EventDbContext"/>
        public EventDbContext(DbContextOptions<EventDbContext> options) : base(options) => Database.Migrate();
    }
}
