/*
 * Registers the email sender as the INotificationSender and the notification service, each once
 * per lifetime scope.
 */
using Autofac;
using LongTermDatabaseService.Notifications;
using LongTermDatabaseService.Services;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Throttled email notifications.
    /// </summary>
    internal class NotificationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Every INotificationSender consumer in a scope receives this email sender.
            builder.RegisterType<EmailNotificationSender>().As<INotificationSender>().InstancePerLifetimeScope();
            builder.RegisterType<NotificationService>().As<INotificationService>().InstancePerLifetimeScope();
        }
    }
}
