namespace LongTermDatabaseService.Notifications;

/// <summary>
/// A message about the state of a system, in English or in Russian.
/// </summary>
public interface INotification
{
    string GetSubject(bool inRussian);
    string GetBody(bool inRussian);
}
