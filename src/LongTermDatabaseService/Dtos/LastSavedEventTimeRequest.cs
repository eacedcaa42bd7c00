using System;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Время последнего сохраненного события
    /// </summary>
    [Serializable]
    public class LastSavedEventTimeRequest
    {
        /// <summary>
        /// ID типа события
        /// </summary>
        [Required]
        public Guid EventTypeId { get; init; }

        /// <summary>
        /// Время последнего полученного события
        /// </summary>
        [Required]
        public DateTime EventTime { get; init; }
    }
}
