using System;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Модель расписания для таблицы ДБ
    /// </summary>
    public class ScheduleModel
    {
        /// <summary>
        /// ID записи
        /// </summary>
        [Key]
        public int Id { get; set; }
        
        /// <summary>
        /// ID системы
        /// </summary>
        public Guid SystemId { get; set; }
        
        /// <summary>
        /// Время старта синхронизации с БД
        /// </summary>
        public TimeSpan SyncStartTime { get; set; }
        
        /// <summary>
        /// Период синхронизации с БД
        /// </summary>
        public int SyncPeriodInHours { get; set; }
    }
}
