namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Rebuilds the list of event databases from the drives' roles, creating missing ones.
    /// </summary>
    public interface IEventDbController
    {
        Task UpdateDatabaseListAsync();
    }
}
