/*
 * Wraps the rest of the request pipeline so that any exception thrown further down is logged and
 * answered with a 500 status and a JSON body holding only the exception message.
 */
using System.Text.Json;
using LongTermDatabaseService.Dtos;

namespace LongTermDatabaseService.Middlewares;

class ExceptionCatcherMiddleware
{
    private readonly RequestDelegate _next;
    private readonly ILogger<ExceptionCatcherMiddleware> _logger;

    public ExceptionCatcherMiddleware(RequestDelegate next, ILogger<ExceptionCatcherMiddleware> logger)
    {
        _next = next;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await _next(context);
        }
        catch (Exception ex)
        {
            // Only middleware and endpoints registered after this one are covered, and the caught
            // exception is not rethrown.
            _logger.LogError(ex, "Error processing request (671F47B0-0223-496E-864B-2FF852AA95B7)");
            await SendErrorResponse(context.Response, ex);
        }
    }

    private async Task SendErrorResponse(HttpResponse httpResponse, Exception exception)
    {
        var errorInfo = new ErrorResponse { Message = exception.Message };
        httpResponse.ContentType = "application/json";
        // Every failure maps to 500, whatever the exception type.
        httpResponse.StatusCode = StatusCodes.Status500InternalServerError;
        await httpResponse.WriteAsync(JsonSerializer.Serialize(errorInfo));
    }
}
