using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Formatters;
using System.Security.Claims;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Odachi.AspNetCore.Authentication.Basic;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http.Authentication;
using Lanmeno.Beltaro.Server.Security;
using Lanmeno.Beltaro.Server.Core.SignalR;
using Lanmeno.Beltaro.Server.API;
using Lanmeno.Beltaro.Server.Core.Models;
using Lanmeno.Beltaro.Server.Core.Controllers;
using Lanmeno.Beltaro.Server.Core.Middleware;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Owin.Builder;
using Owin;

namespace Lanmeno.Beltaro.Server.Core
{
    public class Startup
    {
        private ApplicationUser user;

        public Startup(IHostingEnvironment env)
        {
            user = new ApplicationUser();
        }

        /// <summary>
        /// Resolved on every access rather than cached, so the hub factory and login handler use
        /// whichever server instance is current.
        /// </summary>
        API.Server BeltaroServer => API.Server.CurrentServer;

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Add framework services.
            services.AddAuthentication();
            // Clearing the naming strategy keeps JSON property names exactly as declared instead
            // of camel-casing them, which the web client relies on.
            services.AddMvc().AddJsonOptions(options =>
            {
                var resolver = options.SerializerSettings.ContractResolver;
                // The cast assumes the default resolver is a DefaultContractResolver; a resolver
                // of another type would cause a null reference here.
                if (resolver != null)
                    (resolver as DefaultContractResolver).NamingStrategy = null;
            });
            // The hub is registered with the SignalR global resolver rather than the ASP.NET Core
            // container, because SignalR runs through the OWIN bridge below.
            GlobalHost.DependencyResolver.Register(typeof(NotificationHub), () => new NotificationHub(BeltaroServer));
            services.AddSingleton(BeltaroServer);
            services.AddSingleton(user);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, ILoggerFactory loggerFactory)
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
            AddBasicAuthentication(app);

            app.UseOwin(addToPipeline => {
                addToPipeline(next => {
                    var builder = new Microsoft.Owin.Builder.AppBuilder();

                    // Tying OWIN's disposing token to ApplicationStopping lets SignalR shut down
                    // its connections when the host stops.
                    var lifetime = (IApplicationLifetime)app.ApplicationServices.GetService(typeof(IApplicationLifetime));
                    new Microsoft.Owin.BuilderProperties.AppProperties(builder.Properties).OnAppDisposing = lifetime.ApplicationStopping;

                    // Requests that SignalR does not handle fall through to the next ASP.NET Core
                    // component, which is MVC.
                    builder.Properties["builder.DefaultApp"] = next;
                    builder.MapSignalR();
                    return builder.Build<Func<IDictionary<string, object>, Task>>();
                });
            });
            
            app.UseMvc(routes =>
            {
                // The web service route is registered first so its constraint is checked before
                // the catch-all default route.
                routes.MapRoute(name: "WebService", 
                                    template: WebServiceRouteConstraint.Template, 
                                    defaults: new { controller = "WebService", action = "Execute" },
                                    constraints: new { customConstraint = new WebServiceRouteConstraint() });

                routes.MapRoute(
                    name: "default",
                    template: "{controller}/{action}",
                    defaults: new { controller = "Aurelia", action = "Index" });
            });
        }

        private void AddBasicAuthentication(IApplicationBuilder app)
        {
            app.UseBasicAuthentication(
                options => {
                    options.Realm = "Beltaro Server";

                    options.Events = new BasicEvents() {
                        OnSignIn = context => {
                            // A null user leaves the ticket unset, so the request stays
                            // unauthenticated and basic authentication challenges again.
                            Lanmeno.Beltaro.Server.Security.User user = BeltaroServer.Login(context.Username, context.Password);
                            if (user != null)
                            {
                                var claims = new[] { new Claim(ClaimsIdentity.DefaultNameClaimType, user.UserName) };

                                context.Ticket = new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(claims, context.Options.AuthenticationScheme)), new AuthenticationProperties(), context.Options.AuthenticationScheme);
                                context.HandleResponse();

                                // The single shared ApplicationUser is overwritten on every
                                // successful sign-in, so it always holds the most recent user and
                                // password.
                                this.user.SetUser(user, context.Password);
                            }

                            return Task.FromResult(0);
                        }
                    };
                });
        }
    }
}
