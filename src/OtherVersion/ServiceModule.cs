/*
 * Registers the process runner and three repository types against the interfaces that consumers
 * request, each shared within one lifetime scope.
 */
using Autofac;
using Services.Common.Utils;

namespace OtherVersion;

internal class ServiceModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ProcessService>().As<IProcessService>().InstancePerLifetimeScope();
        builder.RegisterType<UserRepository>().As<IUserRepository>().InstancePerLifetimeScope();
        builder.RegisterType<DriveRepository>().As<IDriveRepository>().InstancePerLifetimeScope();
        builder.RegisterType<ScheduleRepository>().As<IScheduleRepository>().InstancePerLifetimeScope();
    }
}
