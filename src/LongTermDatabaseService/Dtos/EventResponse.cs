using System;
using System.Text.Json;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Сохраненное событие
    /// </summary>
    [Serializable]
    public class EventResponse
    {
        /// <summary>
        /// Идентификатор события
        /// </summary>
        public Guid EventId { get; init; }

        /// <summary>
        /// Событие в формате JSON
        /// </summary>
        public JsonDocument CoreEvent { get; init; }
    }
}
