namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Категория события
    /// </summary>
    public enum EventCategory
    {
        Information,
        Warning,
        Alarm
    }
}
