namespace LongTermDatabaseService.Notifications;

/// <summary>
/// Events sent to the service could not be stored.
/// </summary>
public class SynchronizationErrorNotification : INotification
{
    public string GetSubject(bool inRussian) =>
        inRussian ? "Ошибка синхронизации событий" : "Event synchronization error";

    public string GetBody(bool inRussian) =>
        inRussian
            ? "Не удалось сохранить события в долговременную базу данных."
            : "Events could not be stored in the long-term database.";
}
