/*
 * Registers Swagger generation and a basic-authentication scheme with a matching authorization
 * policy. The scheme and the policy share the name "BasicAuthentication", so endpoints that
 * require the policy are authenticated by BasicAuthenticationHandler.
 */
using LongTermDatabaseService.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Services.Common.Authorization;

namespace LongTermDatabaseService.StartupExtensions
{
    internal static class ServiceExtensions
    {
        public static void ConfigureSwagger(this IServiceCollection services, string serviceName)
        {
            services.AddSwaggerGen(options =>
            {
                options.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = serviceName,
                    Version = "v1"
                });

                // TimeSpan values are shown in the schema as a plain string defaulting to
                // 00:00:00, instead of as an object broken into its component properties.
                options.MapType<TimeSpan>(() => new OpenApiSchema
                {
                    Type = "string",
                    Default = new OpenApiString("00:00:00")
                });
            });
        }

        public static void ConfigureAuthentication(this IServiceCollection services)
        {
            // AddAuthentication is called with no default scheme, so this handler runs only where
            // something names it. The policy below names it by passing the scheme to its builder.
            services.AddAuthentication()
                .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(
                    "BasicAuthentication", _ => { });
            services.AddAuthorization(options =>
            {
                options.AddPolicy("BasicAuthentication", new AuthorizationPolicyBuilder("BasicAuthentication")
                    .RequireAuthenticatedUser()
                    .Build());
            });
        }
    }   
}
