using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    /// <summary>
    /// Hands out new contexts of a system's event databases; the caller disposes them.
    /// </summary>
    internal interface IEventDbContextProvider
    {
        List<EventDbContext> GetContexts(Guid systemId);
        EventDbContext GetContextOrDefault(Guid systemId, DriveRole driveRole);
    }
}
