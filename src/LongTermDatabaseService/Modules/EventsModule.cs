using Autofac;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Services;
using LongTermDatabaseService.Services.Migration;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Event databases, events, their daily removal and the migrations.
    /// </summary>
    internal class EventsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<EventDbContextFactory>().SingleInstance();
            // One instance builds the database list at start and serves it to every caller.
            builder.RegisterType<EventDatabaseManager>().As<IHostedService>().As<IEventDbContextProvider>().As<IEventDbController>().SingleInstance();
            builder.RegisterType<EventRepository>().As<IEventRepository>().InstancePerLifetimeScope();
            builder.RegisterType<EventService>().As<IEventService>().InstancePerLifetimeScope();
            builder.RegisterType<EventsRemover>().InstancePerLifetimeScope();
            builder.RegisterType<EventRemoverService>().As<IHostedService>().SingleInstance();
            builder.RegisterType<MigrationService>().As<IMigrationService>().InstancePerLifetimeScope();
        }
    }
}
