/*
 * Registers both FluentValidation validators as singletons, so one instance of each validates
 * every request.
 */
using Autofac;
using FluentValidation;
using LongTermDatabaseService.Dtos;
using LongTermDatabaseService.Validators;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Validators of the request bodies.
    /// </summary>
    internal class ValidatorsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Consumers must ask for IValidator<IEnumerable<EventRequest>>, not the class, to get
            // EventValidator.
            builder.RegisterType<EventValidator>().As<IValidator<IEnumerable<EventRequest>>>().SingleInstance();
            builder.RegisterType<SettingsValidator>().As<IValidator<UpdateSettingsRequest>>().SingleInstance();
        }
    }
}
