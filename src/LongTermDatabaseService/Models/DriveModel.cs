using System;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Модель диска для таблицы ДБ
    /// </summary>
    public class DriveModel
    {
        /// <summary>
        /// ID записи
        /// </summary>
        [Key]
        public Guid Id { get; set; }
        
        /// <summary>
        /// ID системы
        /// </summary>
        public Guid SystemId { get; set; }
        
        /// <summary>
        /// Роль диска
        /// </summary>
        public DriveRole DriveRole { get; set; }
        
        /// <summary>
        /// Точка монтирования диска
        /// </summary>
        public string MountPoint { get; set; }
    }
}
