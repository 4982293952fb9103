// Stand-in for the central e-Defter server (EdefterApiSwitch), its Schematron rule checker (Saxon)
// and its remote log service, on one port. Own code written from the clients' calls; it keeps
// what it learns in memory (Store) and answers from that.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;

namespace EdefterApiSwitch
{
    public class Server
    {
        public static void Main(string[] args)
        {
            var app = Build(args.Length > 0 ? args[0] : Store.Settings.Url);
            app.Run();
        }

        /// <summary>
        /// Builds the server on the given address: the API under /EdefterApiSwitch, the rule
        /// checker under /Saxon, the log sink at /Log and the update packages under /packages.
        /// </summary>
        public static WebApplication Build(string url)
        {
            Store.Settings.Url = url;
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            app.MapGet("/EdefterApiSwitch/IsAuth", () => Results.Ok());
            app.MapPost("/EdefterApiSwitch/{method}", (string method, HttpRequest request) => Answer(request, body => Methods.Call(method, body)));
            app.MapPost("/Saxon/ValidateXmlWithSch", (HttpRequest request) => Answer(request, RuleChecker.ValidateXmlWithSch));
            app.MapPost("/Log", (HttpRequest request) => Answer(request, body => { Store.Logs.Enqueue(body); return new { ErrorCode = 0 }; }));

            Directory.CreateDirectory(Store.PackageFolder);
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Store.PackageFolder),
                RequestPath = "/packages",
                ServeUnknownFileTypes = true
            });
            return app;
        }

        private static async Task<IResult> Answer(HttpRequest request, Func<JObject, object> handler)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            object answer;
            try
            {
                answer = handler(body);
            }
            catch (Exception ex)
            {
                answer = new { ErrorCode = 1, ErrorDescription = ex.Message };
            }
            return answer == null ? Results.NotFound() : Results.Text(JsonConvert.SerializeObject(answer), "application/json");
        }
    }
}
