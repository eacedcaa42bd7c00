using System;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Расписание синхронизации
    /// </summary>
    [Serializable]
    public class ScheduleRequest
    {
        /// <summary>
        /// Время старта синхронизации с БД
        /// </summary>
        [Required]
        public TimeSpan SyncStartTime { get; init; }

        /// <summary>
        /// Период синхронизации с БД
        /// </summary>
        [Required]
        public int SyncPeriodInHours { get; init; }
    }
}
