/*
 * Maps the three repository types to their interfaces with one instance per lifetime scope, so
 * code within a scope shares them.
 */
using Autofac;

namespace OtherVersion;

internal class RepositoryModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<EventRepository>().As<IEventRepository>().InstancePerLifetimeScope();
        builder.RegisterType<FrameRepository>().As<IFrameRepository>().InstancePerLifetimeScope();
        builder.RegisterType<ConfigurationRepository>().As<Security.IConfigurationRepository>().InstancePerLifetimeScope();
    }
}
