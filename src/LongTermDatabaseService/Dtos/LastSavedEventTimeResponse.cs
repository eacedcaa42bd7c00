using System;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Время последнего сохраненного события
    /// </summary>
    [Serializable]
    public class LastSavedEventTimeResponse
    {
        /// <summary>
        /// ID типа события
        /// </summary>
        public Guid EventTypeId { get; init; }

        /// <summary>
        /// Время последнего полученного события
        /// </summary>
        public DateTime EventTime { get; init; }
    }
}
