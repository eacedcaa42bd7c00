/*
 * Sets up the AutoMapper maps from API requests to stored models and from models to API responses;
 * members with the same name are copied by convention, and ForMember handles the few that differ.
 */
using AutoMapper;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.EventFrame;
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Mapping
{
    /// <summary>
    /// Maps the requests to the models and the models to the responses.
    /// </summary>
    internal class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // The stored event and its frame take the request's Id, which names the frame file.
            CreateMap<EventRequest, EventModel>()
                .ForMember(model => model.JsonEvent, opts => opts.MapFrom(request => request.CoreEventWithEventParams))
                .ForMember(model => model.HasFrame, opts => opts.MapFrom(request => request.Frame != null));
            // Gives the frame writer the same event JSON that the stored model gets.
            CreateMap<EventRequest, EventWithFrame>()
                .ForMember(frame => frame.CoreEvent, opts => opts.MapFrom(request => request.CoreEventWithEventParams));
            // Reverses the rename made for storage, so a response carries the stored JSON as
            // CoreEvent.
            CreateMap<EventModel, EventResponse>()
                .ForMember(response => response.CoreEvent, opts => opts.MapFrom(model => model.JsonEvent));
            // Filter fields map to search parameters by name only, so a renamed property is left
            // at its default unless the configuration is validated.
            CreateMap<EventFilterRequest, EventSearchParams>();

            // Each pair below maps in one direction only, requests into models and models into
            // responses, and no reverse map exists.
            CreateMap<DriveRequest, DriveModel>();
            CreateMap<DriveModel, DriveResponse>();
            CreateMap<ScheduleRequest, ScheduleModel>();
            CreateMap<ScheduleModel, ScheduleResponse>();
            CreateMap<EventStorageSettingsRequest, EventStorageSettingsModel>();
            CreateMap<EventStorageSettingsModel, EventStorageSettingsResponse>();
            CreateMap<NotificationSettingsRequest, NotificationSettingsModel>();
            CreateMap<NotificationSettingsModel, NotificationSettingsResponse>();
            CreateMap<LastSavedEventTimeRequest, LastSavedEventTimeModel>();
            CreateMap<LastSavedEventTimeModel, LastSavedEventTimeResponse>();
        }
    }
}
