using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace EventFrameStorage;

/// <summary>
/// Includes extension extensions methods for initiating application object
/// </summary>
internal static class HostBuilderExtensions
{
    /// <summary>
    /// Configure autofac to resolve dependencies
    /// </summary>
    /// <param name="b">host builder</param>
    public static void UseAutofacContainer(this IHostBuilder b)
    {
        b.UseServiceProviderFactory(new AutofacServiceProviderFactory())
            .ConfigureContainer<ContainerBuilder>(containerBuilder =>
            {
                containerBuilder.RegisterModule<RepositoryModule>();
                containerBuilder.RegisterModule<ServiceModule>();
                containerBuilder.RegisterModule<MediatorModule>();
                containerBuilder.RegisterModule<ValidatorModule>();
                containerBuilder.RegisterModule<MappingModule>();
                containerBuilder.RegisterModule<CachingModule>();
                containerBuilder.RegisterModule<LoggingModule>();
                containerBuilder.RegisterModule<SecurityModule>();
                containerBuilder.RegisterModule<EventModule>();
                containerBuilder.RegisterModule<JobModule>();
                containerBuilder.RegisterModule<NotificationModule>();
            });
    }

    /// <summary>
    /// Configure serilog as the loggin middleware.
    /// </summary>
    /// <param name="b">host builder</param>
    public static void UseSerilogLogging(this IHostBuilder b)
    {
        b.UseSerilog((hostingContext, loggerConfig)
            => loggerConfig.ReadFrom.Configuration(hostingContext.Configuration));
    }
    
    /// <summary>
    /// Configure host to use any current available system it is deployed on
    /// </summary>
    /// <param name="b">host builder</param>
    public static void UseHostLifetime(this IHostBuilder b)
    {
        //Windows Service
        if (OperatingSystem.IsWindows())
        {
            b.UseWindowsService();
            return;
        }

        //SystemD
        b.UseSystemd();
    }
}
