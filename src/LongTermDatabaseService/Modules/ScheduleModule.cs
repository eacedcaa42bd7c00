/*
 * Registers the schedule repository and schedule service with Autofac, each created once per
 * lifetime scope and shared within it.
 */
using Autofac;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Services.Schedule;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Synchronization schedules.
    /// </summary>
    internal class ScheduleModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ScheduleRepository>().As<IScheduleRepository>().InstancePerLifetimeScope();
            builder.RegisterType<ScheduleService>().As<IScheduleService>().InstancePerLifetimeScope();
        }
    }
}
