/*
 * Registers the notification settings repository and service with Autofac, each created once per
 * lifetime scope, so callers within one scope share the same instances.
 */
using Autofac;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Services;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Notification (email) settings.
    /// </summary>
    internal class EmailSettingsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<NotificationSettingsRepository>().As<INotificationSettingsRepository>().InstancePerLifetimeScope();
            builder.RegisterType<NotificationSettingsService>().As<INotificationSettingsService>().InstancePerLifetimeScope();
        }
    }
}
