/*
 * Exposes the HTTP endpoints for storing and reading events per system. A POST validates the whole
 * batch, maps it to event models, and stores them through the event service. It then stores the
 * frames of the events that carry one through the frame service. The read endpoints map stored
 * events to response DTOs, and the search endpoint first maps the filter body to repository search
 * parameters. The frame endpoint looks up a single frame by event, channel and time.
 */
using AutoMapper;
using FluentValidation;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Models;
using LongTermDatabaseService.Services;
using Microsoft.AspNetCore.Mvc;
using Services.Common.Authorization;
using System.ComponentModel.DataAnnotations;

namespace LongTermDatabaseService.Controllers
{
    [ApiController]
    [BasicAuthorization]
    [Route( "api/v1/events" )]
    public class EventsController : ControllerBase
    {
        private readonly IValidator<IEnumerable<EventRequest>> _eventRequestValidator; 
        private readonly IEventService _eventService;
        private readonly IFrameService _frameService;
        private readonly IMapper _mapper;

        public EventsController( IEventService eventService,
                                 IFrameService frameService,
                                 IMapper mapper,
                                 IValidator<IEnumerable<EventRequest>> eventRequestValidator ) {
            _eventService = eventService;
            _frameService = frameService;
            _mapper = mapper;
            _eventRequestValidator = eventRequestValidator;
        }

        [HttpPost( "{systemId:guid}/{serverId:guid}" )]
        public async Task<ActionResult> AddEventsAsync( Guid systemId,
                                                        Guid serverId,
                                                        [FromBody] IEnumerable<EventRequest> request ) {
            // The whole batch is validated as one sequence, so one bad event rejects the entire
            // request and nothing is stored.
            var validationResult = await _eventRequestValidator.ValidateAsync( request );
            if ( !validationResult.IsValid ) {
                // Only the first validation error's message is returned, even when several rules
                // fail.
                return BadRequest( validationResult.Errors[0].ErrorMessage );
            }

            var events = _mapper.Map<IEnumerable<EventModel>>( request );
            // Events are stored before frames, so if event storage throws, no frames are written
            // for this batch.
            await _eventService.AddEventsAsync( systemId, serverId, events );

            // Only requests with a non-null Frame are mapped. With no such events, an empty
            // sequence is still passed to SaveFramesAsync.
            var eventsWithFrames = _mapper.Map<IEnumerable<EventFrame.EventWithFrame>>(
                request.Where( ev => ev.Frame != null ) );
            await _frameService.SaveFramesAsync( systemId, eventsWithFrames );

            return Ok();
        }

        [HttpGet( "{systemId:guid}" )]
        public async Task<ActionResult<IEnumerable<EventResponse>>> GetAllEventsAsync( Guid systemId ) {
            var events = await _eventService.GetEventsAsync( systemId );
            var response = _mapper.Map<IEnumerable<EventResponse>>( events );

            return Ok( response );
        }

        [HttpGet( "{systemId:guid}/frame" )]
        public async Task<ActionResult<byte[]>> GetEventFrame( Guid systemId,
                                                               [FromQuery, Required] Guid eventId,
                                                               [FromQuery, Required] Guid channelId,
                                                               [FromQuery, Required] DateTime eventTime ) {
            // A false success flag means no frame matched the given event, channel and time, and
            // the client gets 404 without a body.
            var (success, frame) = await _frameService.TryGetFrameAsync( systemId, eventId, channelId, eventTime );
            if ( !success ) {
                return NotFound();
            }

            return Ok( frame );
        }

        [HttpPost( "{systemId:guid}/search" )]
        public async Task<ActionResult<IEnumerable<EventResponse>>> GetEventsAsync( Guid systemId,
                                                                                    [FromBody] EventFilterRequest filterRequest ) {
            // The filter body is converted into EventSearchParams, which also carries the result
            // limit and sort order that the repository applies.
            var searchParams = _mapper.Map<EventSearchParams>( filterRequest );
            var events = await _eventService.GetEventsAsync( systemId, searchParams );
            var response = _mapper.Map<IEnumerable<EventResponse>>( events );

            return Ok( response );
        }
    }
}
