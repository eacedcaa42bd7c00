/*
 * Registers drive handling with Autofac: the process service and drive info provider as
 * singletons, and the drive repository and service once per lifetime scope.
 */
using Autofac;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Services;
using LongTermDatabaseService.Storage;
using Services.Common.Utils;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Drives of the host and their roles per system.
    /// </summary>
    internal class DrivesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // These singletons live as long as the container, so they must not take scoped types
            // such as the repository, which would then outlive its scope.
            builder.RegisterType<ProcessService>().As<IProcessService>().SingleInstance();
            builder.RegisterType<DrivesInfoProvider>().As<IDrivesInfoProvider>().SingleInstance();
            builder.RegisterType<DriveRepository>().As<IDriveRepository>().InstancePerLifetimeScope();
            builder.RegisterType<DrivesService>().As<IDrivesService>().InstancePerLifetimeScope();
        }
    }
}
