/*
 * Configures the Kestrel host that Main.Start builds. Services register MVC, Swagger generation
 * through ConfigureSwaggerOptions and an in-memory cache. The pipeline serves the Swagger JSON and
 * UI before handing requests to MVC routes.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace WebApiLibrary
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }
        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddLogging();
            services.AddMvcCore(options =>
            {
                // Endpoint routing is off because the pipeline uses UseMvc routing.
                options.EnableEndpointRouting = false;
            });

            services.AddTransient<Microsoft.Extensions.Options.IConfigureOptions<Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions>, ConfigureSwaggerOptions>();
            services.AddSwaggerGen();
            services.AddDistributedMemoryCache();

            services.AddMvc().SetCompatibilityVersion(CompatibilityVersion.Version_2_0);
        }

        public void Configure(IApplicationBuilder app,
            IHostingEnvironment env)
        {                        
            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                // This path must match the document name QRPay defined in ConfigureSwaggerOptions.
                c.SwaggerEndpoint("/swagger/QRPay/swagger.json", "QRPay");
            });
            app.UseMvc();
        }
    }
}
