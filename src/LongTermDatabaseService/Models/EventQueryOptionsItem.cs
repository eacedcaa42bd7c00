using System;
using System.Collections.Generic;
using System.Linq;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Класс содержащий в себе данные, выходящие за рамки запроса.
    /// Данные в списке ЛЕВУЮ часть относятся к какой-то группе.
    /// Между собой группы данных объеденяются через ИЛИ.
    /// Данные из одной группы объеденяются через И.
    /// В список Data передается какое-либо значение.
    /// который будет сравниваться с соответствующим значением из DbEvent.
    /// ColumnName - Название свойства from DbEvent.
    /// dbDataComparisonType - тип сравнения (больше, меньше и т.д.).
    /// </summary>
    [Serializable]
    public class EventQueryOptions
    {
        /// <summary>
        /// Параметры фильтра
        /// </summary>
        public List<List<EventQueryOptionsItem>> Comparisons { get; init; }
    }

    /// <summary>
    /// Класс, описывающий 1 параметр фильтра событий
    /// </summary>
    [Serializable]
    public class EventQueryOptionsItem
    {
        /// <summary>
        /// Название параметра события
        /// </summary>
        public string ColumnName { get; init; }
        
        /// <summary>
        /// Данные параметра события
        /// </summary>
        public object Data { get; init; }
        
        /// <summary>
        /// Тип сравнения
        /// </summary>
        public ArchiveDbDataComparisonTypes DbDataComparisonType { get; init; }
    }
}
