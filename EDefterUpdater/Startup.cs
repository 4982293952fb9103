/*
 * Configures the web host: MVC with attribute-free legacy routing and Newtonsoft JSON, plus CORS
 * open to every origin, method and header.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Serialization;
using RalraTec;

namespace EDefterUpdater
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
            services.AddCors();
            // Endpoint routing is turned off because Configure uses UseMvc, which requires that.
            services.AddMvc(options => options.EnableEndpointRouting = false)
                .SetCompatibilityVersion(Microsoft.AspNetCore.Mvc.CompatibilityVersion.Version_2_1);
            services.AddMvc()
                .AddNewtonsoftJson(options => {
                // The default resolver keeps property names as declared in C#, instead of
                // converting them to camelCase.
                options.SerializerSettings.ContractResolver = new DefaultContractResolver();
                });
        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // CORS runs before MVC so its headers are applied to controller responses.
            app.UseCors(options => options.AllowAnyOrigin()
                                            .AllowAnyMethod()
                                            .AllowAnyHeader());

            app.UseMvc();

        }
    }
}
