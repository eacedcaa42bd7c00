/*
 * Serves HTTP endpoints under api/v1/settings that read and update the configuration stored for
 * one system, identified by a GUID in the route. Each read action fetches models from a service
 * and maps them to response DTOs through AutoMapper. The combined GET fills a single response
 * object from four services. The PATCH validates the request, writes drives, schedule, event
 * settings and notification settings in that order, and then calls UpdateDatabaseListAsync on the
 * event database controller. The last-saved-event-time endpoints are also keyed by a server GUID.
 */
using Services.Common.Authorization;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Models;
using AutoMapper;
using FluentValidation;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Services;
using LongTermDatabaseService.Services.Schedule;
using Microsoft.AspNetCore.Mvc;

namespace LongTermDatabaseService.Controllers
{
    [BasicAuthorization]
    [ApiController]
    [Route("api/v1/settings")]
    public class SettingsController : ControllerBase
    {
        private readonly IDrivesService _drivesService;
        private readonly IScheduleService _scheduleService;
        private readonly IEventStorageSettingsService _eventStorageSettingsService;
        private readonly ILastSavedEventTimeService _lastSavedEventTimeService;
        private readonly INotificationSettingsService _notificationSettingsService;
        private readonly IMapper _mapper;
        private readonly IEventDbController _eventDbController;
        private readonly IValidator<UpdateSettingsRequest> _settingsValidator;

        public SettingsController(IDrivesService drivesService, IScheduleService scheduleService,
            IEventStorageSettingsService eventStorageSettingsService, IMapper mapper, IEventDbController eventDbController, IValidator<UpdateSettingsRequest> settingsValidator, ILastSavedEventTimeService lastSavedEventTimeService, INotificationSettingsService notificationSettingsService)
        {
            _drivesService = drivesService;
            _scheduleService = scheduleService;
            _eventStorageSettingsService = eventStorageSettingsService;
            _lastSavedEventTimeService = lastSavedEventTimeService;
            _notificationSettingsService = notificationSettingsService;
            _mapper = mapper;
            _eventDbController = eventDbController;
            _settingsValidator = settingsValidator;
        }

        /// <summary>
        /// The guid route constraint means a systemId that is not a GUID does not match this route
        /// at all, so the action is never reached.
        /// </summary>
        [HttpGet("{systemId:guid}/schedule")]
        public async Task<ActionResult<ScheduleResponse>> GetScheduleAsync(Guid systemId)
        {
            var scheduleModel = await _scheduleService.GetScheduleAsync(systemId);
            var scheduleResponse = _mapper.Map<ScheduleResponse>(scheduleModel);
            return scheduleResponse;
        }

        [HttpGet("{systemId:guid}/events")]
        public async Task<IEnumerable<EventStorageSettingsResponse>> GetEventSettingsAsync(Guid systemId)
        {
            // Only the settings returned by GetEnabledSettingsAsync are exposed, and the list is
            // returned directly rather than wrapped in an ActionResult.
            var eventStorageSettingsModels = await _eventStorageSettingsService.GetEnabledSettingsAsync(systemId);
            var eventStorageSettingsResponses =
                _mapper.Map<IEnumerable<EventStorageSettingsResponse>>(eventStorageSettingsModels);

            return eventStorageSettingsResponses;
        }

        [HttpGet("{systemId:guid}")]
        public async Task<ActionResult<ServiceSettingsResponse>> GetSettingsAsync(Guid systemId)
        {
            // The response is filled one section at a time, and each service call is awaited
            // before the next starts, so the calls run one after another rather than concurrently.
            var settingsResponse = new ServiceSettingsResponse();

            var driveModels = await _drivesService.GetDrivesAsync(systemId);
            settingsResponse.Drives = _mapper.Map<IEnumerable<DriveResponse>>(driveModels);

            var scheduleModel = await _scheduleService.GetScheduleAsync(systemId);
            settingsResponse.Schedule = _mapper.Map<ScheduleResponse>(scheduleModel);

            var eventStorageSettingsModels = await _eventStorageSettingsService.GetEnabledSettingsAsync(systemId);
            settingsResponse.EventSettings = _mapper.Map<IEnumerable<EventStorageSettingsResponse>>(eventStorageSettingsModels);
            
            var notificationSettingsModel = await _notificationSettingsService.GetNotificationSettingsAsync(systemId);
            settingsResponse.NotificationSettings=_mapper.Map<NotificationSettingsResponse>(notificationSettingsModel);

            return settingsResponse;
        }

        [HttpGet("{systemId:guid}/last-saved-events-time/{serverId:guid}")]
        public async Task<IEnumerable<LastSavedEventTimeResponse>> GetLastSavedEventsTimeAsync(Guid systemId,
            Guid serverId)
        {
            var lastSavedEventsTime = await _lastSavedEventTimeService.GetLastSavedEventsTimeAsync(systemId, serverId);

            var lastSavedEventTimeResponse =
                _mapper.Map<IEnumerable<LastSavedEventTimeResponse>>(lastSavedEventsTime);

            return lastSavedEventTimeResponse;
        }

        [HttpPatch("{systemId:guid}")]
        public async Task<ActionResult> UpdateSettingsAsync(Guid systemId, [FromBody] UpdateSettingsRequest request, [FromQuery] bool force)
        {
            // Validation runs before any write, so a rejected request changes nothing. Only the
            // first error message is returned, so a client with three invalid fields sees them one
            // per attempt.
            var validationResult = await _settingsValidator.ValidateAsync(request);
            if (!validationResult.IsValid)
            {
                return BadRequest(validationResult.Errors[0].ErrorMessage);
            }

            var driveModels = _mapper.Map<IEnumerable<DriveModel>>(request.Drives);
            // Drives are written first, and both failure paths return before the schedule, event
            // and notification settings are touched. A false result becomes a 400 response, while
            // an InvalidOperationException becomes a 409 carrying the exception's message. The
            // force query flag is passed through unchanged.
            try
            {
                var isDrivesUpdated = await _drivesService.UpdateDrivesAsync(systemId, driveModels, force);
                if (!isDrivesUpdated)
                {
                    return BadRequest("This driveRole is already assigned to another drive");
                }
            }
            catch (InvalidOperationException ex)
            {
                return Conflict(ex.Message);
            }

            var scheduleModel = _mapper.Map<ScheduleModel>(request.Schedule);
            // The route systemId is set after mapping, so it replaces whatever value the mapper
            // produced.
            scheduleModel.SystemId = systemId;
            // Drives are already saved at this point, and the remaining steps sit outside the try
            // block. An exception from here on therefore leaves the earlier updates in place.
            await _scheduleService.UpdateScheduleAsync(scheduleModel);

            var eventStorageSettingModels =
                _mapper.Map<IEnumerable<EventStorageSettingsModel>>(request.EventSettings);
            await _eventStorageSettingsService.AddOrUpdateSettingsAsync(systemId, eventStorageSettingModels);

            var notificationSettingsModel = _mapper.Map<NotificationSettingsModel>(request.NotificationSettings);
            await _notificationSettingsService.AddOrUpdateNotificationSettingsAsync(systemId,notificationSettingsModel);

            // This runs only after every settings section has been stored, so it sees the updated
            // configuration.
            await _eventDbController.UpdateDatabaseListAsync();

            return Ok();
        }

        [HttpPatch("{systemId:guid}/last-saved-events-time/{serverId:guid}")]
        public async Task<IActionResult> UpdateLastSavedEventsTimeAsync(Guid systemId, Guid serverId,
            [FromBody] IEnumerable<LastSavedEventTimeRequest> request)
        {
            var lastSavedEventTimeModels =
                _mapper.Map<IEnumerable<LastSavedEventTimeModel>>(request);
            // Each entry is stamped with the route's serverId and systemId, replacing any mapped
            // values, and is saved individually in sequence. An empty body returns Ok without
            // calling the service.
            foreach (var lastSavedEventTimeModel in lastSavedEventTimeModels)
            {
                lastSavedEventTimeModel.ServerId = serverId;
                lastSavedEventTimeModel.SystemId = systemId;
                await _lastSavedEventTimeService.AddOrUpdateLastSavedEventTimeAsync(lastSavedEventTimeModel);
            }

            return Ok();
        }
    }
}
