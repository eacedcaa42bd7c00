/*
 * Lets startup register the exception-catching middleware with one call on the application
 * builder.
 */
namespace LongTermDatabaseService.Middlewares;

static class ExceptionCatcherMiddlewareExtensions
{
    public static IApplicationBuilder UseExceptionCatcher(this IApplicationBuilder appBuilder)
    {
        return appBuilder.UseMiddleware<ExceptionCatcherMiddleware>();
    }
}
