using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Модель времени последнего события для таблицы ДБ
    /// </summary>
    public class LastSavedEventTimeModel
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
        /// ID сервера
        /// </summary>
        public Guid ServerId { get; set; }
        
        /// <summary>
        /// ID типа события
        /// </summary>
        public Guid EventTypeId { get; set; }
        
        /// <summary>
        /// Время последнего полученного события
        /// </summary>
        public DateTime EventTime { get; set; }
    }
}
