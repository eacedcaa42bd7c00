/*
 * FluentValidation rules for a batch of event requests. The list must not be empty, and the
 * CoreEventWithEventParams document of every item must have a JSON object at its root.
 */
using FluentValidation;
using LongTermDatabaseService.Dtos;

namespace LongTermDatabaseService.Validators
{
    internal class EventValidator : AbstractValidator<IEnumerable<EventRequest>>
    {
        public EventValidator()
        {
            RuleFor(requests => requests).NotEmpty().WithMessage("Events list is empty");
            // {CollectionIndex} is replaced with the zero-based position of the failing item.
            RuleForEach(events => events).Must(ContainCorrectCoreEvent)
                .WithMessage("Event {CollectionIndex} must contain core event object");
        }

        private static bool ContainCorrectCoreEvent(EventRequest ev) =>
            ev.CoreEventWithEventParams.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object;
    }
}
