/*
 * Carries the notification settings a client sends: how to authenticate to the SMTP server, who
 * sends and who receives, the server and mailbox credentials, the message language, and the
 * switches for low free space and sync error alerts with their percentage threshold. Once
 * deserialization finishes, a callback fills in a missing mailbox user name from the sender
 * address. System.Text.Json runs the callback through IJsonOnDeserialized; setting the properties
 * directly in code does not run it.
 */
using Services.Common.Notifications.Email;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Настройки уведомлений
    /// </summary>
    [Serializable]
    public class NotificationSettingsRequest : IJsonOnDeserialized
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

        /// <summary>
        /// Подставляет адрес отправителя, если имя пользователя не задано
        /// </summary>
        /// <param name="context">контекст десериализации</param>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // The ??= assigns only when SmtpUserName is null, so an empty user name is kept as is.
            // With the user name absent and AddressFrom set, both end up holding the same sender
            // value. If AddressFrom is also null, the user name stays null.
            SmtpUserName ??= AddressFrom;
        }

        void IJsonOnDeserialized.OnDeserialized() => OnDeserializedMethod(default);
    }
}
