using System;
using System.Collections.Generic;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Dtos
{
    /// <summary>
    /// Тело GET-запроса при получении событий
    /// </summary>
    [Serializable]
    public class EventFilterRequest
    {
        /// <summary>
        /// Время начала запроса
        /// </summary>
        public DateTime StartTime { get; init; }
        
        /// <summary>
        /// Время конца запроса
        /// </summary>
        public DateTime FinishTime { get; init; }
        
        /// <summary>
        /// Выбранные инициаторы события
        /// </summary>
        public List<Guid> SelectedInitiators { get; init; }
        
        /// <summary>
        /// Выбранные идентификаторы базовых типов событий
        /// </summary>
        public List<Guid> SelectedEventTypeIds { get; init; }
        
        /// <summary>
        /// Выбранные типы инициаторов события
        /// </summary>
        public List<int> SelectedInitiatorTypes { get; init; }
        
        /// <summary>
        /// Выбранные каналы к которым относится событие
        /// </summary>
        public List<Guid> SelectedChannels { get; init; }
        
        /// <summary>
        /// Выбранные категории события
        /// </summary>
        public List<EventCategory> SelectedCategories { get; init; }
        
        /// <summary>
        /// Лимит на количество извлекаемых событий
        /// </summary>
        public int Limit { get; init; }

        /// <summary>
        /// Только события с кадром
        /// </summary>
        public bool OnlyWithFrame { get; init; }

        /// <summary>
        /// Данные выходящие за рамки запроса.
        /// Данные в списке ЛЕВУЮ часть относятся к какой-то группе.
        /// Между собой группы данных объеденяются через ИЛИ.
        /// Данные из одной группы объеденяются через И.
        /// В список Data передается какое-либо значение.
        /// который будет сравниваться с соответствующим значением из DbEvent.
        /// ColumnName - Название свойства from DbEvent.
        /// dbDataComparisonType - тип сравнения (больше, меньше и т.д.).
        /// </summary>
        public EventQueryOptions QueryOptions { get; init; }
        
        /// <summary>
        /// Направление сортировки (asc, desc).
        /// </summary>
        public SortOrder SortOrder { get; init; }
    }
}
