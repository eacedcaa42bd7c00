/*
 * Builds and runs the service's web host. It loads the Serilog settings file and environment
 * variables, checks that the required configuration keys exist and reads them. If command-line
 * arguments are given, it hands control to a Windows service manager. Otherwise it wires up
 * Autofac, Serilog, Kestrel, the PostgreSQL EF Core context, Swagger, authentication and
 * controllers, then builds and runs the app. The configuration is read before the argument check
 * because the service manager's name is built from the brand and app name.
 */
#nullable disable
using System.IO;
using Autofac.Extensions.DependencyInjection;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Middlewares;
using LongTermDatabaseService.Modules;
using LongTermDatabaseService.StartupExtensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Any;
using Serilog;
using Services.Common;
using Services.Common.Authorization;
using Services.Common.Middlewares;
using Services.Common.Windows;

namespace LongTermDatabaseService
{
    class Program
    {
        static void Main(string[] args)
        {
            // The content root is set to the assembly's folder, so relative configuration files
            // resolve next to the executable rather than against the current working directory.
            var webApplicationOptions = new WebApplicationOptions
            {
                ApplicationName = typeof(Program).Assembly.FullName,
                ContentRootPath = Path.GetDirectoryName(typeof(Program).Assembly.Location),
                Args = args
            };
            WebApplicationBuilder appBuilder = WebApplication.CreateBuilder(webApplicationOptions);

            // Passing false makes the Serilog settings file required, so startup throws if it is
            // missing. Environment variables are added after it and override its values.
            appBuilder.Configuration.AddJsonFile("appsettings.serilog.json", false)
                .AddEnvironmentVariables();
            appBuilder.Configuration
                .MustContainField("Application:Brand")
                .MustContainField("Application:AppName")
                .MustContainField("AlwaysRedirectToHttps")
                .MustContainField("ConnectionStrings:DefaultConnectionString")
                .MustContainField("ConnectionStrings:ConnectionStringWithDatabasePlaceholder");

            string brand = appBuilder.Configuration["Application:Brand"];
            string appName = appBuilder.Configuration["Application:AppName"];
            var kestrelSettings = appBuilder.Configuration.GetSection("Network");
            // bool.Parse accepts only "true" or "false" in any letter case and throws on anything
            // else.
            bool alwaysRedirectToHttps = bool.Parse(appBuilder.Configuration["AlwaysRedirectToHttps"]);
            string postgresConnectionString = appBuilder.Configuration.GetConnectionString("DefaultConnectionString");

            // Any argument at all takes this path and returns before the web host is built. The
            // service name is the brand and app name joined with no separator.
            if (args.Length > 0)
            {
                var manager = new WindowsServiceManager(brand + appName);
                manager.Start(args);
                return;
            }

            Logger.ConfigureLoggerFolder(brand, appName);
            appBuilder.Host.ConfigureAutofac();
            appBuilder.Host.ConfigureSerilog();
            appBuilder.Host.ConfigureSystemService();


            appBuilder.WebHost
                .UseKestrel(opts =>
                {
                    opts.Configure(kestrelSettings);
                    // 1073741824 bytes is 1 GiB, the largest request body Kestrel accepts.
                    opts.Limits.MaxRequestBodySize = 1073741824;
                });

            appBuilder.Services
                .AddDbContext<ApplicationDbContext>(opts => opts
                    .UseNpgsql(postgresConnectionString)
                    .UseSnakeCaseNamingConvention());

            appBuilder.Services.ConfigureSwagger(appName);

            appBuilder.Services.ConfigureAuthentication();

            appBuilder.Services.AddControllers();
            appBuilder.Services.AddEndpointsApiExplorer();
            appBuilder.Services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());

            // Every service registration must happen before Build, and the pipeline is configured
            // on the built app.
            var webApp = appBuilder.Build();
            webApp.ConfigureApplication(appBuilder.Environment, alwaysRedirectToHttps);
            webApp.Run();
        }
    }
}
