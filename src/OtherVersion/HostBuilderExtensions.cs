/*
 * Sets up a generic host in three separate steps: an Autofac container filled from a fixed list of
 * modules, Serilog logging configured from application settings, and running as a Windows service
 * or a systemd unit depending on the platform. Each method changes only the builder it extends.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Serilog;

namespace OtherVersion;

/// <summary>
/// Host builder extensions for autofac, serilog and running on different platforms
/// </summary>
internal static class HostBuilderExtensions
{
    /// <summary>
    /// Registers components
    /// </summary>
    public static void UseAutofacModules(this IHostBuilder b)
    {
        b.UseServiceProviderFactory(new AutofacServiceProviderFactory());
        // Modules are loaded in this order, and when two of them register the same service,
        // Autofac resolves the one registered last as the default.
        b.ConfigureContainer<ContainerBuilder>(
            containerBuilder =>
            {
                containerBuilder.RegisterModule<RepositoryModule>();
                containerBuilder.RegisterModule<ServiceModule>();
                containerBuilder.RegisterModule<FeatureModuleA>();
                containerBuilder.RegisterModule<FeatureModuleB>();
                containerBuilder.RegisterModule<FeatureModuleC>();
                containerBuilder.RegisterModule<FeatureModuleD>();
                containerBuilder.RegisterModule<FeatureModuleE>();
                containerBuilder.RegisterModule<FeatureModuleF>();
                containerBuilder.RegisterModule<FeatureModuleG>();
                containerBuilder.RegisterModule<EventModule>();
                containerBuilder.RegisterModule<FeatureModuleH>();
            });
    }

    /// <summary>
    /// Configure using serilog as logging provider
    /// </summary>
    public static void UseSerilogLogging(this IHostBuilder b) =>
        b.UseSerilog(((hostingContext, loggerConfig) =>
        {
            // Sinks, levels and enrichers all come from configuration, so logging can change
            // without a code change.
            loggerConfig.ReadFrom.Configuration(hostingContext.Configuration);
        }));

    /// <summary>
    /// Method to support cross-platform behavior
    /// </summary>
    public static void UseWindowsOrSystemdService(this IHostBuilder b)
    {
        // Only one of the two integrations is ever added, and each lets the app run normally when
        // it is not started by that service manager.
        if (OperatingSystem.IsWindows())
        {
            b.UseWindowsService();
        }
        else
        {
            b.UseSystemd();
        }
    }
}
