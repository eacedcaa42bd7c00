/*
 * Registers the event storage settings repository and service with Autofac, each created once per
 * lifetime scope, so callers within one scope share the same instances.
 */
using Autofac;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Services;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Storage periods of events and frames.
    /// </summary>
    internal class EventStorageSettingsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<EventStorageSettingsRepository>().As<IEventStorageSettingsRepository>().InstancePerLifetimeScope();
            builder.RegisterType<EventStorageSettingsService>().As<IEventStorageSettingsService>().InstancePerLifetimeScope();
        }
    }
}
