/*
 * Builds the request pipeline in this order: optional HTTPS redirection, Swagger only in the
 * Development environment, the Serilog middleware, the exception catcher, routing, authorization
 * and controller endpoints.
 */
using LongTermDatabaseService.Middlewares;
using Services.Common.Middlewares;

namespace LongTermDatabaseService.StartupExtensions
{
    internal static class ApplicationBuilderExtensions
    {
        public static void ConfigureApplication(this IApplicationBuilder app, IWebHostEnvironment env, bool useHttpsRedirection)
        {
            if (useHttpsRedirection) app.UseHttpsRedirection();

            if (env.IsDevelopment())
            {
                app.UseSwagger();
                app.UseSwaggerUI();
            }

            app.UseSerilog();

            app.UseExceptionCatcher();

            app.UseRouting();

            // Authorization has to sit between routing and endpoints so that it can read the
            // policies of the matched endpoint.
            app.UseAuthorization();

            app.UseEndpoints(opts => opts.MapControllers());
        }
    }
}
