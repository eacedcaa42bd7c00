using System;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Расписание синхронизации
    /// </summary>
    [Serializable]
    public class ScheduleResponse
    {
        /// <summary>
        /// Время старта синхронизации с БД
        /// </summary>
        public TimeSpan SyncStartTime { get; init; }

        /// <summary>
        /// Период синхронизации с БД
        /// </summary>
        public int SyncPeriodInHours { get; init; }
    }
}
