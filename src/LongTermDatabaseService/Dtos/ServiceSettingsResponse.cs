using System;
using System.Collections.Generic;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Настройки сервиса
    /// </summary>
    [Serializable]
    public class ServiceSettingsResponse
    {
        /// <summary>
        /// Диски
        /// </summary>
        public IEnumerable<DriveResponse> Drives { get; set; }

        /// <summary>
        /// Расписание
        /// </summary>
        public ScheduleResponse Schedule { get; set; }

        /// <summary>
        /// Настройки сохранения событий
        /// </summary>
        public IEnumerable<EventStorageSettingsResponse> EventSettings { get; set; }

        /// <summary>
        /// Настройки уведомлений
        /// </summary>
        public NotificationSettingsResponse NotificationSettings { get; set; }
    }
}
