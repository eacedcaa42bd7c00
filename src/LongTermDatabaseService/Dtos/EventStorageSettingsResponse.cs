using Services.Common.DateTimeTools;
using System;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Параметры сохранения событий
    /// </summary>
    [Serializable]
    public class EventStorageSettingsResponse
    {
        /// <summary>
        /// Идентификатор типа события
        /// </summary>
        public Guid EventId { get; init; }

        /// <summary>
        /// Флаг, определяющий наличие галочки "Сохранять события?" в настройках
        /// </summary>
        public bool ShouldSaveEvent { get; init; }
        
        /// <summary>
        /// Выбранный предустановленный период времени, отображаемый в выпадающем списке в настройках "Срок хранения события"
        /// </summary>
        public TimeDurationPreset EventDurationPreset { get; init; }

        /// <summary>
        /// Срок хранения события
        /// </summary>
        public int EventStorageTime { get; init; }

        /// <summary>
        /// Флаг, определяющий наличие галочки "Сохранять кадры?" в настройках
        /// </summary>
        public bool ShouldSaveFrame { get; init; }

        /// <summary>
        /// Выбранный предустановленный период времени, отображаемый в выпадающих списках в настройках "Срок хранения кадра"
        /// </summary>
        public TimeDurationPreset FrameDurationPreset { get; init; }

        /// <summary>
        /// Срок хранения кадра
        /// </summary>
        public int FrameStorageTime { get; init; }
    }
}
