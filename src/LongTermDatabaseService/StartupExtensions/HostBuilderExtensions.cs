/*
 * Configures the generic host in three ways. It swaps the default service container for Autofac
 * and registers the application's modules. It makes Serilog read its settings from the host
 * configuration. It chooses Windows service or systemd integration based on the operating system.
 * Program calls all three on the host builder before building the app.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using LongTermDatabaseService.Modules;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Hosting.Systemd;
using Serilog;

namespace LongTermDatabaseService.StartupExtensions
{
    internal static class HostBuilderExtensions
    {
        public static void ConfigureAutofac(this IHostBuilder builder)
        {
            // Registrations from these modules go into the same container as the ones made through
            // IServiceCollection. If two modules register the same service, Autofac's default is
            // that the later registration wins, so the order of modules can matter.
            builder.UseServiceProviderFactory(new AutofacServiceProviderFactory())
                .ConfigureContainer<ContainerBuilder>(containerBuilder =>
                {
                    containerBuilder.RegisterModule<AuthModule>();
                    containerBuilder.RegisterModule<DrivesModule>();
                    containerBuilder.RegisterModule<ValidatorsModule>();
                    containerBuilder.RegisterModule<EventsModule>();
                    containerBuilder.RegisterModule<ScheduleModule>();
                    containerBuilder.RegisterModule<EventStorageSettingsModule>();
                    containerBuilder.RegisterModule<LastSavedEventTimeModule>();
                    containerBuilder.RegisterModule<FrameModule>();
                    containerBuilder.RegisterModule<EmailSettingsModule>();
                    containerBuilder.RegisterModule<NotificationModule>();
                });
        }

        public static void ConfigureSerilog(this IHostBuilder builder)
        {
            // The host configuration includes appsettings.serilog.json and the environment
            // variables added in Program.
            builder.UseSerilog((hostingContext, loggerConfig) => loggerConfig.ReadFrom.Configuration(hostingContext.Configuration));
        }

        public static void ConfigureSystemService(this IHostBuilder builder)
        {
            // Every non-Windows system gets systemd integration. Each call only takes effect when
            // the process is actually running under that service manager.
            if (OperatingSystem.IsWindows())
                builder.UseWindowsService();
            else builder.UseSystemd();
        }
    }
}
