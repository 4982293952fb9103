/*
 * Configures the web host that Program builds. Services are CORS, MVC with endpoint routing off
 * and Newtonsoft JSON, and a Swagger document. Requests pass through CORS, then the exception
 * middleware, then the MVC controllers. Swagger's JSON and UI are added after MVC, with the UI
 * served at the site root.
 */
using System;
using System.IO;
using EDefter.Middlewares;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Serialization;
using Microsoft.OpenApi.Models;

namespace EDefter
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddCors();
            // Endpoint routing is disabled because the pipeline uses UseMvc, which needs the older
            // routing.
            services.AddMvc(options => options.EnableEndpointRouting = false).SetCompatibilityVersion(CompatibilityVersion.Version_2_1);
            services.AddMvc().AddNewtonsoftJson(options =>
            {
                // DefaultContractResolver keeps property names as declared instead of camel-casing
                // them, so JSON keys match C# names such as ErrorCode.
                options.SerializerSettings.ContractResolver = new DefaultContractResolver();
            });

            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "EDefter",
                    Version = "1.0",
                    Description = "EDefter Client",
                });
                //Set the comments path for the Swagger JSON and UI.
                var xmlPath = Path.Combine(AppContext.BaseDirectory, $"{GetType().Namespace}.xml");
                // XML comments are included only when a documentation file named after the
                // namespace, such as EDefter.xml, sits beside the binaries. Otherwise Swagger
                // still works, just without descriptions.
                if (File.Exists(xmlPath))
                {
                    c.IncludeXmlComments(xmlPath);
                }
            });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseCors(options => options.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader());
            // Placed after CORS and before MVC, so it wraps controller execution.
            app.UseMiddleware<ExceptionMiddleware>();
            app.UseMvc();
            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "EDefter API V1");
                // An empty prefix serves the Swagger UI at the root URL instead of under /swagger.
                c.RoutePrefix = string.Empty;
            });
        }
    }
}
