using Services.Common.Notifications.Email;
using System;
using System.Collections.Generic;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Настройки уведомлений
    /// </summary>
    [Serializable]
    public class NotificationSettingsResponse
    {
        /// <summary>
        /// Тип авторизации
        /// </summary>
        public SmtpAuthorizationType SmtpAuthorizationType { get; set; }

        /// <summary>
        /// От кого
        /// </summary>
        public string AddressFrom { get; set; }

        /// <summary>
        /// Кому
        /// </summary>
        public IEnumerable<string> AddressesTo { get; set; }

        /// <summary>
        /// OAuth-ключ
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Адрес SMTP-сервера
        /// </summary>
        public string SmtpServerAddress { get; set; }

        /// <summary>
        /// Порт SMTP-сервера
        /// </summary>
        public int SmtpServerPort { get; set; }

        /// <summary>
        /// Имя пользователя для подключения к почтовому ящику
        /// </summary>
        public string SmtpUserName { get; set; }

        /// <summary>
        /// Пароль для подключения к почтовому ящику
        /// </summary>
        public string SmtpServerPassword { get; set; }

        /// <summary>
        /// Язык сообщений
        /// </summary>
        public string LanguageLocale { get; set; }

        /// <summary>
        /// Состояние галочки при низком уровне свободного места на диске хранения событий в процентах
        /// </summary>
        public bool LowDriveFreeSpaceErrorNotificationEnabled { get; set; }

        /// <summary>
        /// Процент свободного места на диске
        /// </summary>
        public int DriveFreeSpacePercentage { get; set; }

        /// <summary>
        /// Состояние галочки при ошибке при синхронизации с базой данных
        /// </summary>
        public bool SynchronizationErrorNotificationEnabled { get; set; }
    }
}
