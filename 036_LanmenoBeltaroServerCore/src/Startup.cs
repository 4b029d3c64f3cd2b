using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Formatters;
using System.Security.Claims;
using Newtonsoft.Json;
using System.Text;
using Newtonsoft.Json.Serialization;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using Lanmeno.Beltaro.Server.Core.SignalR;
using Lanmeno.Beltaro.Server.Core.Controllers;
using Lanmeno.Beltaro.Server.Core.Middleware;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lanmeno.Beltaro.Server.Core
{
    public class Startup
    {
        public const string AntiforgeryCookieName = "XSRF-TOKEN";
        public const string AntiforgeryHeaderName = "X-XSRF-TOKEN";

        public Startup(IWebHostEnvironment env)
        {
        }

        /// <summary>
        /// Resolved on every access rather than cached, so the token validation uses whichever
        /// server instance is current.
        /// </summary>
        Api.Server BeltaroServer => Api.Server.CurrentServer;

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Add framework services.
            // Bearer tokens are the ones AuthenticationHelpers issues at login: signed with the
            // installation id, issuer and audience "Beltaro Server".
            services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidIssuer = "Beltaro Server",
                    ValidAudience = "Beltaro Server",
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(BeltaroServer.Context.Info.InstallationId))
                });
            services.AddResponseCompression();
            // The [ValidateAntiForgeryToken] routes take the request token from this header.
            services.AddAntiforgery(options => options.HeaderName = AntiforgeryHeaderName);
            // Clearing the naming strategy keeps JSON property names exactly as declared instead
            // of camel-casing them, which the web client relies on.
            // Controllers are services too, because SolutionController takes the MetricsController.
            services.AddMvc().AddControllersAsServices().AddNewtonsoftJson(options =>
            {
                var resolver = options.SerializerSettings.ContractResolver;
                // The cast assumes the default resolver is a DefaultContractResolver; a resolver
                // of another type would cause a null reference here.
                if (resolver != null)
                    (resolver as DefaultContractResolver).NamingStrategy = null;
            });
            // The broadcaster pushes the server's command events to the clients of the hub.
            services.AddSignalR();
            services.AddHostedService<SignalREventBroadcaster>();
            services.AddSingleton(BeltaroServer);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
            // Middleware runs in registration order: compression and status pages wrap everything
            // after them, and static files are served before authentication, so they need no
            // sign-in.
            app.UseCompression();

            app.UseStatusCodePages();

            app.UseStaticFiles(new StaticFileOptions()
            {
                OnPrepareResponse = (fileContext) =>
                {
                    // Bundles are cached in the physical file system to avoid the expense of generating the bundle everytime the server is accessed.
                    // However we need to make sure we return the content as a gzipped file as that is how it was saved.
                    if (fileContext.File.PhysicalPath.Contains("bundles"))
                    {
                        // Only .css and .js files under a path containing "bundles" get the gzip
                        // header; other files in that folder are served as plain content.
                        if (fileContext.File.Name.EndsWith(".css") || fileContext.File.Name.EndsWith(".js"))
                        {
                            fileContext.Context.Response.Headers.Add("Content-Encoding", "gzip");
                        }
                    }
                }
            });

            // Authentication is added before SignalR and MVC so that hub and controller requests
            // carry the signed-in principal.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();

            // Every response to a signed-in client hands out the antiforgery token: the antiforgery
            // cookie, and the request token in the XSRF-TOKEN cookie, which the client sends back
            // in the X-XSRF-TOKEN header. The token is bound to the user the bearer token names.
            var antiforgery = app.ApplicationServices.GetRequiredService<IAntiforgery>();
            app.Use((context, next) =>
            {
                if (context.User.Identity?.IsAuthenticated == true)
                    context.Response.Cookies.Append(AntiforgeryCookieName, antiforgery.GetAndStoreTokens(context).RequestToken, new CookieOptions { HttpOnly = false });
                return next(context);
            });

            app.UseEndpoints(endpoints =>
            {
                // The hub keeps the path the OWIN SignalR of the first version was served on.
                endpoints.MapHub<BeltaroServerEventHub>("/signalr");

                // The web service route is registered first so its constraint is checked before
                // the catch-all default route.
                endpoints.MapControllerRoute(name: "WebService",
                                    pattern: WebServiceRouteConstraint.Template,
                                    defaults: new { controller = "WebService", action = "Execute" },
                                    constraints: new { customConstraint = new WebServiceRouteConstraint() });

                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller}/{action}",
                    defaults: new { controller = "Aurelia", action = "Index" });
            });
        }
    }
}
