namespace LongTermDatabaseService.Models
{
    /// <summary>
    /// Роль диска: None - не используется, Main и Duplicate - хранят события, Reserved - используется,
    /// когда запись на Main и Duplicate не удалась
    /// </summary>
    public enum DriveRole
    {
        None,
        Main,
        Duplicate,
        Reserved
    }
}
