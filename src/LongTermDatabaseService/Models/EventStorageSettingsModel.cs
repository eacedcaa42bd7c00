using Services.Common.DateTimeTools;
using System;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Модель настроек сохранения событий для таблицы ДБ
    /// </summary>
    public class EventStorageSettingsModel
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
        /// ID типа события
        /// </summary>
        public Guid EventId { get; set; }
        
        /// <summary>
        /// Состояние галочки сохранения событий
        /// </summary>
        public bool ShouldSaveEvent { get; set; }
        
        /// <summary>
        /// Предустановленное время выранное пользователем в выпадающем списке
        /// </summary>
        public TimeDurationPreset EventDurationPreset { get; set; }
        
        /// <summary>
        /// Срок хранения события
        /// </summary>
        public int EventStorageTime { get; set; }
        
        /// <summary>
        /// Состояние галочки сохранения кадров
        /// </summary>
        public bool ShouldSaveFrame { get; set; }

        /// <summary>
        /// Тип единицы времени
        /// </summary>
        public TimeDurationPreset FrameDurationPreset { get; set; }

        /// <summary>
        /// Количество выбранных пользователем единиц времени
        /// </summary>
        public int FrameStorageTime { get; set; }
    }
}
