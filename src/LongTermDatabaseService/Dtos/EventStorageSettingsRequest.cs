using Services.Common.DateTimeTools;
using System;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Параметры сохранения событий
    /// </summary>
    [Serializable]
    public class EventStorageSettingsRequest
    {
        /// <summary>
        /// Идентификатора типа события
        /// </summary>
        [Required]
        public Guid EventId { get; init; }

        /// <summary>
        /// Флаг, определяющий наличие галочки "Сохранять события?" в настройках
        /// </summary>
        [Required]
        public bool ShouldSaveEvent { get; init; }
        
        /// <summary>
        /// Выбранный предустановленный период времени, отображаемый в выпадающем списке в настройках "Срок хранения события"
        /// </summary>
        [Required]
        public TimeDurationPreset EventDurationPreset { get; init; }

        /// <summary>
        /// Срок хранения события
        /// </summary>
        [Required]
        public int EventStorageTime { get; init; }

        /// <summary>
        /// Флаг, определяющий наличие галочки "Сохранять кадры?" в настройках
        /// </summary>
        [Required]
        public bool ShouldSaveFrame { get; init; }

        /// <summary>
        /// Выбранный предустановленный период времени, отображаемый в выпадающих списках в настройках "Срок хранения кадра"
        /// </summary>
        [Required]
        public TimeDurationPreset FrameDurationPreset { get; init; }

        /// <summary>
        /// Срок хранения кадра
        /// </summary>
        [Required]
        public int FrameStorageTime { get; init; }
    }
}
