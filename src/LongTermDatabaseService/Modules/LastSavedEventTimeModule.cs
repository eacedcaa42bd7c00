/*
 * Registers the last saved event time repository and service with Autofac, each created once per
 * lifetime scope and shared within that scope.
 */
using Autofac;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Services;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Times of the last saved events.
    /// </summary>
    internal class LastSavedEventTimeModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LastSavedEventTimeRepository>().As<ILastSavedEventTimeRepository>().InstancePerLifetimeScope();
            builder.RegisterType<LastSavedEventTimeService>().As<ILastSavedEventTimeService>().InstancePerLifetimeScope();
        }
    }
}
