/*
 * Keeps one last-saved event time per system, server and event type, either updating the existing
 * record or adding a new one, and lists these records for a system and server.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LongTermDatabaseService.Services;

internal class LastSavedEventTimeService : ILastSavedEventTimeService
{
    private readonly ILastSavedEventTimeRepository _lastSavedEventTimeRepository;

    public LastSavedEventTimeService(ILastSavedEventTimeRepository lastSavedEventTimeRepository)
    {
        _lastSavedEventTimeRepository = lastSavedEventTimeRepository;
    }

    /// <inheritdoc />
    public async Task AddOrUpdateLastSavedEventTimeAsync(LastSavedEventTimeModel lastSavedEventTime)
    {
        var oldEventTime = await _lastSavedEventTimeRepository.GetOrDefaultAsync(lastSavedEventTime.SystemId,
            lastSavedEventTime.ServerId, lastSavedEventTime.EventTypeId);
        if (oldEventTime != null)
        {
            // Only the time is changed, and it is replaced as given, whether it is earlier or
            // later than the stored one.
            oldEventTime.EventTime = lastSavedEventTime.EventTime;
            await _lastSavedEventTimeRepository.UpdateAsync(oldEventTime);
        }
        else
        {
            await _lastSavedEventTimeRepository.AddAsync(lastSavedEventTime);
        }
    }

    /// <inheritdoc />
    public async Task<IEnumerable<LastSavedEventTimeModel>> GetLastSavedEventsTimeAsync(Guid systemId, Guid serverId)
    {
        return await _lastSavedEventTimeRepository.GetAsync(systemId, serverId);
    }
}
