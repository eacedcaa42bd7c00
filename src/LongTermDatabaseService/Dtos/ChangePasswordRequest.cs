using System;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Запрос смены пароля
    /// </summary>
    [Serializable]
    public class ChangePasswordRequest
    {
        /// <summary>
        /// Новый пароль
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [RegularExpression("^[a-zA-Z0-9а-яёА-ЯЁ!@#$%&()_-]*$")]
        public string NewPassword { get; init; }
    }
}
