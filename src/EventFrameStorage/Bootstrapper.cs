/*
 * Starts the service. It layers the Serilog settings file (required) and environment variables
 * onto the default configuration and requires brand, app name, HTTPS flag and both connection
 * strings. Any command-line argument hands control to a Windows service manager and ends the run.
 * Otherwise it builds a web host with Autofac, Serilog, a Windows-service or systemd lifetime,
 * Kestrel endpoints from the "Network" section, and a PostgreSQL context with snake_case naming.
 * Configuration is read before the argument check because the service name comes from it.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Services.Common;
using Services.Common.Windows;

namespace EventFrameStorage;

internal class Bootstrapper
{
    private static void Main(string[] args)
    {
        var options = new WebApplicationOptions
        {
            ApplicationName = typeof(Bootstrapper).Assembly.FullName,
            ContentRootPath = Path.GetDirectoryName(typeof(Bootstrapper).Assembly.Location),
            Args = args
        };
        
        var builder = WebApplication.CreateBuilder(options);
        builder.Configuration.AddJsonFile("appsettings.serilog.json", false)
            .AddEnvironmentVariables();
        builder.Configuration
            .MustContainField("Application:Brand")
            .MustContainField("Application:AppName")
            .MustContainField("AlwaysRedirectToHttps")
            .MustContainField("ConnectionStrings:DefaultConnectionString")
            .MustContainField("ConnectionStrings:ConnectionStringWithDatabasePlaceholder");

        //we are going to need these to determine how to start the service on runtime
        var brand = builder.Configuration["Application:Brand"];
        var appName = builder.Configuration["Application:AppName"];
        var kestrelSettings = builder.Configuration.GetSection("Network");
        // bool.Parse accepts only "true" or "false", in any case, and throws on anything else.
        var useHttps = bool.Parse(builder.Configuration["AlwaysRedirectToHttps"]!);
        var postgresConnectionString = builder.Configuration.GetConnectionString("DefaultConnectionString");

        if (args.Length > 0)
        {
            // Brand and app name are joined with no separator, so "Acme" and "Storage" give
            // "AcmeStorage".
            var installer = new WindowsServiceManager(brand + appName);
            installer.Start(args);
            return;
        }

        Logger.ConfigureLoggerFolder(brand, appName);

        //Configure Autofac as Inversion of control container
        builder.Host.UseAutofacContainer();

        //Add Serilog to the app-builder
        builder.Host.UseSerilogLogging();

        //Add windows service or linux system-d lifetime
        builder.Host.UseHostLifetime();

        builder.WebHost.UseKestrel(opts =>
        {
            opts.Configure(kestrelSettings);
            // 1024 * 1024 * 1024 is 1,073,741,824 bytes per request body.
            opts.Limits.MaxRequestBodySize = 1024 * 1024 * 1024; //1GB 
        });

        // The context and its options are both scoped, so each request gets its own instance.
        builder.Services.AddDbContext<ApplicationDbContext>(opts =>
            opts.UseNpgsql(postgresConnectionString)
                .UseSnakeCaseNamingConvention(), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        ServiceRegistrations.AddApplicationServices(builder.Services, appName);

        ServiceRegistrations.AddSupportServices(builder.Services);

        builder.Services.AddControllers();

        //API-Doc
        builder.Services.AddEndpointsApiExplorer();

        //Auto-Mapper
        builder.Services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());

        var application = builder.Build();
        
        // Middleware is added only after Build, because it needs the built application.
        ApplicationPipeline.ConfigurePipeline(application, builder.Environment, useHttps);

        application.Run();
    }
}
