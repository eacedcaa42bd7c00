using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Модель пользователя для таблицы ДБ
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// ID записи
        /// </summary>
        [Key]
        public int Id { get; set; }
        
        /// <summary>
        /// Логин пользователя
        /// </summary>
        public string UserName { get; set; }
        
        /// <summary>
        /// Хэш пароля пользователя
        /// </summary>
        public string PasswordHash { get; set; }
    }
}
