using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Модель события для таблицы ДБ
    /// </summary>
    public class EventModel
    {
        /// <summary>
        /// Идентификатор записи
        /// </summary>
        [Key]
        public Guid Id { get; init; }
        
        /// <summary>
        /// Идентификатор события
        /// </summary>
        public Guid EventId { get; set; }
        
        /// <summary>
        /// Идентификатор канала события
        /// </summary>
        public Guid ChannelId { get; set; }
        
        /// <summary>
        /// Идентификатор инициатора
        /// </summary>
        public Guid InitiatorId { get; set; }
        
        /// <summary>
        /// Тип инициатора
        /// </summary>
        public int InitiatorType { get; set; }

        /// <summary>
        /// Категория события
        /// </summary>
        public EventCategory EventCategory { get; set; }
        
        /// <summary>
        /// Наличие кадра к событию
        /// </summary>
        public bool HasFrame { get; set; }
        
        /// <summary>
        /// Время события
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Событие и параметры события в формате JSON
        /// </summary>
        [Column(TypeName = "jsonb")]
        public JsonDocument JsonEvent { get; set; }
    }
}
