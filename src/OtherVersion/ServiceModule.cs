/*
 * Registers four repository types against the interfaces that consumers request, each shared
 * within one lifetime scope; a request for Security.CommandRunner gets a
 * Security.ChannelRepository.
 */
using Autofac;

namespace OtherVersion;

internal class ServiceModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<Security.ChannelRepository>().As<Security.CommandRunner>().InstancePerLifetimeScope();
        builder.RegisterType<UserRepository>().As<IUserRepository>().InstancePerLifetimeScope();
        builder.RegisterType<DriveRepository>().As<IDriveRepository>().InstancePerLifetimeScope();
        builder.RegisterType<ScheduleRepository>().As<IScheduleRepository>().InstancePerLifetimeScope();
    }
}
