/*
 * Replacement of the shared Services.Common library (not served by any registry): request logging,
 * handed on to Serilog.AspNetCore.
 */
using Microsoft.AspNetCore.Builder;
using Serilog;

namespace Services.Common.Middlewares;

public static class ApplicationBuilderExtensions
{
    public static IApplicationBuilder UseSerilog(this IApplicationBuilder app)
    {
        return app.UseSerilogRequestLogging();
    }
}
