using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.EventFrame;

interface IEventFrameStorage
{
    /// <summary>
    /// The first copy of the event's frame found on the system's drives, or null.
    /// </summary>
    Task<byte[]?> GetOrDefaultAsync(Guid systemId, EventModel eventModel);

    /// <summary>
    /// Writes the frame to the main and duplicate drives, or to the reserve one when both fail.
    /// </summary>
    Task SaveAsync(Guid systemId, EventWithFrame eventWithFrame);

    /// <summary>
    /// Removes the event type's date folders dated before deleteToTime from every drive.
    /// </summary>
    Task DeleteAsync(Guid systemId, Guid eventTypeId, DateTime deleteToTime);
}
