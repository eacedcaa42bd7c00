/*
 * Carries one event and its snapshot bytes to frame storage; Id names the frame file, EventId the
 * event-type folder and the date of Timestamp the date folder.
 */
using System.Text.Json;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.EventFrame;

[Serializable]
public class EventWithFrame
{
    public Guid Id { get; init; }

    public Guid EventId { get; set; }

    public Guid ChannelId { get; set; }

    public Guid InitiatorId { get; set; }

    public EventCategory EventCategory { get; set; }

    public byte[] Frame { get; set; }

    public DateTime Timestamp { get; set; }

    public JsonDocument CoreEvent { get; set; }
}
