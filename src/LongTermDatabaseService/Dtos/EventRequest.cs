using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Событие для сохранения
    /// </summary>
    [Serializable]
    public class EventRequest
    {
        /// <summary>
        /// Идентификатор события
        /// </summary>
        [Required]
        public Guid EventId { get; init; }

        /// <summary>
        /// Идентификатор канала события
        /// </summary>
        [Required]
        public Guid ChannelId { get; init; }

        /// <summary>
        /// Идентификатор инициатора
        /// </summary>
        [Required]
        public Guid InitiatorId { get; init; }

        /// <summary>
        /// Тип инициатора
        /// </summary>
        [Required]
        public int InitiatorType { get; init; }

        /// <summary>
        /// Категория события
        /// </summary>
        [Required]
        public EventCategory EventCategory { get; init; }

        /// <summary>
        /// Время события
        /// </summary>
        [Required]
        public DateTime Timestamp { get; init; }

        /// <summary>
        /// Кадр события
        /// </summary>
        public byte[] Frame { get; init; }

        /// <summary>
        /// Событие и параметры события в формате JSON
        /// </summary>
        [Required]
        public JsonDocument CoreEventWithEventParams { get; init; }

        /// <summary>
        /// Идентификатор записи
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
    }
}
