/*
 * Handles event routes for a system under basic authorization: bulk insert of events with optional
 * frames, listing all events, filtered search, and fetching one frame's bytes. Request DTOs are
 * checked by an injected validator and converted by AutoMapper into models for the event service
 * and the frame store. Responses are mapped back into EventResponse DTOs.
 */
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using FluentValidation;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.EventFrame;
using LongTermDatabaseService.Models;
using Microsoft.AspNetCore.Mvc;
using Services.Common.Authorization;

namespace OtherVersion;

[ApiController]
[Route("api/v1/events")]
[BasicAuthorization]
public class EventsController : ControllerBase
{
    /// <summary>
    /// Validates the whole request sequence at once, not each event on its own.
    /// </summary>
    private readonly IValidator<IEnumerable<EventRequest>> _eventRequestValidator;
    private readonly IEventService _eventService;
    private readonly IEventFrameStore _frameService;
    private readonly IMapper _mapper;

    public EventsController(IEventService eventService,
        IEventFrameStore frameService,
        IMapper mapper,
        IValidator<IEnumerable<EventRequest>> eventRequestValidator)
    {
        _eventService = eventService;
        _frameService = frameService;
        _mapper = mapper;
        _eventRequestValidator = eventRequestValidator;
    }

    /// <summary>
    /// Добавляет события и кадры по указанным данным
    /// </summary>
    /// <param name="systemId">Идентификатор системы</param>
    /// <param name="serverId">Идентификатор сервера</param>
    /// <param name="request">Данные для добавления</param>
    [HttpPost("{systemId:guid}/{serverId:guid}")]
    public async Task<ActionResult> AddEventsAsync(Guid systemId, Guid serverId,
        [FromBody] IEnumerable<EventRequest> request)
    {
        // Only the first validation error's message is returned, so a request with several
        // problems reports just one of them.
        var validationResult = await _eventRequestValidator.ValidateAsync(request);
        if (!validationResult.IsValid)
            return BadRequest(validationResult.Errors[0].ErrorMessage);

        var events = _mapper.Map<IEnumerable<EventModel>>(request);
        // Events are stored before frames, and the two calls share no transaction, so a failure
        // while saving frames leaves the events already stored.
        await _eventService.AddEventsAsync(systemId, serverId, events);

        // Only events that carry a Frame are mapped and saved. If none do, SaveEventFrames still
        // runs, with an empty sequence; serverId is not passed to the frame store.
        var framesToAdd = _mapper.Map<IEnumerable<EventWithFrame>>(request.Where(ev => ev.Frame != null));
        await _frameService.SaveEventFrames(systemId, framesToAdd);

        return Ok();
    }

    /// <summary>
    /// Получить события
    /// </summary>
    /// <param name="systemId">Id Системы</param>
    [HttpGet("{systemId:guid}")]
    public async Task<ActionResult<IEnumerable<EventResponse>>> GetAllEventsAsync(Guid systemId)
    {
        var events = await _eventService.GetEventsAsync(systemId);
        var mapped = _mapper.Map<IEnumerable<EventResponse>>(events);
        return Ok(mapped);
    }

    /// <summary>
    /// A frame is addressed by system, event, channel and event time; all three query values are
    /// required, so a request missing one fails model validation before this method runs.
    /// </summary>
    [HttpGet("{systemId:guid}/frame")]
    public async Task<ActionResult<byte[]>> GetEventFrame(Guid systemId,
        [Required] [FromQuery] Guid eventId,
        [Required] [FromQuery] Guid channelId,
        [Required] [FromQuery] DateTime eventTime)
    {
        // A false state means the frame was not found and gives a 404; otherwise the raw bytes are
        // returned.
        var (state, data) = await _frameService.GetFrameData(systemId, eventId, channelId, eventTime);
        if (!state)
            return NotFound();

        return Ok(data);
    }

    [HttpPost("{systemId:guid}/search")]
    public async Task<ActionResult<IEnumerable<EventResponse>>> GetEventsAsync(Guid systemId,
        [FromBody] EventFilterRequest filterRequest)
    {
        // The filter DTO is translated into the event service's search parameter type before
        // querying.
        var param = _mapper.Map<EventSearchParams>(filterRequest);
        var events = await _eventService.GetEventsAsync(systemId, param);
        var mapped = _mapper.Map<IEnumerable<EventResponse>>(events);
        return Ok(mapped);
    }
}
