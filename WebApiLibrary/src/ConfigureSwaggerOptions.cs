/*
 * Supplies the Swagger generator with a single API document named QRPay. Startup registers this
 * class as an options configurator, so the options system runs Configure whenever
 * SwaggerGenOptions are built.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace WebApiLibrary
{
    public class ConfigureSwaggerOptions : IConfigureOptions<SwaggerGenOptions>
    {
        public void Configure(SwaggerGenOptions options)
        {
            // The document name becomes the path segment in /swagger/QRPay/swagger.json that
            // Startup's UI endpoint points at.
            options.SwaggerDoc("QRPay", GetSwaggerDocInfo("QRPay"));
        }

        static OpenApiInfo GetSwaggerDocInfo(string version)
        {
            return new OpenApiInfo
            {
                Title = "QUAVONO WebAPI",
                Version = version,
                Description = "QUAVONO WebAPI",
                Contact = new OpenApiContact
                {
                    Name = "QUAVONO WebAPI service"
                },
                License = new OpenApiLicense
                {
                    Name = "QUAVONO WebAPI"
                }
            };
        }
    }
}
