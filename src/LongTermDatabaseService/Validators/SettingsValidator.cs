/*
 * Validates a settings update. No drive role other than None may appear on more than one drive.
 * Every event storage setting must have event and frame duration presets that are defined members
 * of their enum.
 */
using FluentValidation;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Models;
using Services.Common.DateTimeTools;

namespace LongTermDatabaseService.Validators
{
    internal class SettingsValidator : AbstractValidator<UpdateSettingsRequest>
    {
        public SettingsValidator()
        {
            RuleFor(x => x.Drives)
                .Must(ContainOnlyUniqueRoles)
                .WithMessage("Only one drive can be selected for each role")
                .WithName(nameof(DriveRequest));

            // ChildRules applies the nested rules to each element of EventSettings separately.
            RuleForEach(x => x.EventSettings).ChildRules(eventStorageRequest =>
            {
                eventStorageRequest.RuleFor(request => request.EventDurationPreset)
                    .IsInEnum()
                    .WithMessage("Incorrect duration preset for event")
                    .WithName(nameof(TimeDurationPreset));
                eventStorageRequest.RuleFor(request => request.FrameDurationPreset)
                    .IsInEnum()
                    .WithMessage("Incorrect duration preset for frame")
                    .WithName(nameof(TimeDurationPreset));
            });
        }
        
        /// <summary>
        /// Walks the drives in order, remembers each role already seen and returns false at the
        /// first repeat. None is never remembered, so any number of drives may have it. For
        /// example, roles [A, None, None, B] give true, while [A, B, A] give false at the third
        /// drive.
        /// </summary>
        private static bool ContainOnlyUniqueRoles(IEnumerable<DriveRequest> newDriveSettings)
        {
            var roles = new List<DriveRole>();
            foreach (DriveRequest driveRequest in newDriveSettings)
            {
                bool doesContainsRole = roles.Contains(driveRequest.DriveRole);
                if (doesContainsRole) return false;
                if(driveRequest.DriveRole != DriveRole.None) roles.Add(driveRequest.DriveRole);
            }
            return true;
        }
    }
}
