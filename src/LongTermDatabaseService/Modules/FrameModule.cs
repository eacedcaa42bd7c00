/*
 * Registers the frame storage and the frame service behind their interfaces, and
 * EventFramesRemover as itself, each once per lifetime scope.
 */
using Autofac;
using LongTermDatabaseService.EventFrame;
using LongTermDatabaseService.Services;

namespace LongTermDatabaseService.Modules
{
    /// <summary>
    /// Event frames on the drives.
    /// </summary>
    internal class FrameModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<EventFrameStorage>().As<IEventFrameStorage>().InstancePerLifetimeScope();
            builder.RegisterType<FrameService>().As<IFrameService>().InstancePerLifetimeScope();
            // Has no interface registration, so consumers must ask for the class itself.
            builder.RegisterType<EventFramesRemover>().InstancePerLifetimeScope();
        }
    }
}
