using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Запрос обновления настроек сервиса
    /// </summary>
    [Serializable]
    public class UpdateSettingsRequest
    {
        /// <summary>
        /// Диски
        /// </summary>
        [Required]
        public IEnumerable<DriveRequest> Drives { get; init; }

        /// <summary>
        /// Расписание
        /// </summary>
        [Required]
        public ScheduleRequest Schedule { get; init; }

        /// <summary>
        /// Настройки сохранения событий
        /// </summary>
        [Required]
        public IEnumerable<EventStorageSettingsRequest> EventSettings { get; init; }

        /// <summary>
        /// Настройки уведомлений
        /// </summary>
        [Required]
        public NotificationSettingsRequest NotificationSettings { get; init; }
    }
}
