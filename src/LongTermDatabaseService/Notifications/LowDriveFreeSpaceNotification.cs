/*
 * Builds the low free space message from a threshold percentage and a list of mount points, in
 * either language.
 */
namespace LongTermDatabaseService.Notifications;

/// <summary>
/// Drives whose free space fell below the percentage set in the notification settings.
/// </summary>
public class LowDriveFreeSpaceNotification : INotification
{
    private readonly int _criticalPercentage;
    /// <summary>
    /// The list is kept as passed rather than copied, so later changes by the caller show up in the
    /// body.
    /// </summary>
    private readonly List<string> _mountPoints;

    public LowDriveFreeSpaceNotification(int criticalPercentage, List<string> mountPoints)
    {
        _criticalPercentage = criticalPercentage;
        _mountPoints = mountPoints;
    }

    public string GetSubject(bool inRussian) =>
        inRussian ? "Мало свободного места на дисках" : "Low free space on drives";

    /// <summary>
    /// For 10 and the mount points /data and /backup, the English body reads "Free space on drives
    /// /data, /backup is below 10%."
    /// </summary>
    public string GetBody(bool inRussian)
    {
        string drives = string.Join(", ", _mountPoints);
        return inRussian
            ? $"Свободного места на дисках {drives} меньше {_criticalPercentage}%."
            : $"Free space on drives {drives} is below {_criticalPercentage}%.";
    }
}
