/*
 * Looks up the stored frame of a single event and saves the frames of incoming events. A lookup
 * first finds the matching event through the event search, then reads its frame from frame
 * storage.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.EventFrame;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LongTermDatabaseService.Services;

using Models;

internal class FrameService : IFrameService
{
    private readonly IEventService _eventService;
    private readonly IEventFrameStorage _eventFrameStorage;

    public FrameService(IEventService eventService, IEventFrameStorage eventFrameStorage)
    {
        _eventService = eventService;
        _eventFrameStorage = eventFrameStorage;
    }
    
    /// <inheritdoc />
    public async Task<(bool isSuccess, byte[] frame)> TryGetFrameAsync(Guid systemId, Guid eventId, Guid channelId, DateTime eventDateTime)
    {
        // Start and finish times are the same, so only an event at exactly eventDateTime, with the
        // given type and channel and with a frame, can match; at most one is returned.
        var searchParams = new EventSearchParams
        {
            SelectedEventTypeIds = new List<Guid> { eventId },
            SelectedChannels = new List<Guid> { channelId },
            StartTime = eventDateTime,
            FinishTime = eventDateTime,
            OnlyWithFrame = true,
            Limit = 1
        };

        var events = await _eventService.GetEventsAsync(systemId, searchParams);
        var foundEvent = events.FirstOrDefault();
        if (foundEvent == null)
        {
            // A missing event and a missing frame both give false with an empty array, not null,
            // so callers cannot tell the two cases apart.
            return (false, Array.Empty<byte>());
        }

        var foundFrame = await _eventFrameStorage.GetOrDefaultAsync(systemId, foundEvent);
        if (foundFrame == null)
        {
            return (false, Array.Empty<byte>());
        }

        return (true, foundFrame);
    }

    /// <inheritdoc />
    public async Task SaveFramesAsync(Guid systemId, IEnumerable<EventWithFrame> eventsWithFrames)
    {
        foreach (var eventWithFrame in eventsWithFrames)
        {
            // Frames are saved one at a time in input order; a failure stops the loop and leaves
            // earlier frames saved.
            await _eventFrameStorage.SaveAsync(systemId, eventWithFrame);
        }
    }
}
