/*
 * Wires up event storage and the throttling recorder; resolving IEventRecorder builds a
 * FileExistenceCache that receives the scope's IEventStorage.
 */
using Autofac;

namespace OtherVersion;

internal class EventModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<EventStorage>().As<IEventStorage>().InstancePerLifetimeScope();
        builder.RegisterType<FileExistenceCache>().As<IEventRecorder>().InstancePerLifetimeScope();
    }
}
