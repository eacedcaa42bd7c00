namespace LongTermDatabaseService.Dtos;

/// <summary>
/// Dto that filters events by their initiators
/// </summary>
[Serializable]
public record EventInitiatorFilterItem
{
    /// <summary>
    /// Type of the initiator service
    /// </summary>
    public int InitiatorType { get; init; }

    /// <summary>
    /// Selected initiators
    /// </summary>
    public List<Guid> SelectedInitiators { get; init; }

    /// <summary>
    /// Excluded initiators
    /// </summary>
    public List<Guid> ExcludedInitiators { get; init; }
}
