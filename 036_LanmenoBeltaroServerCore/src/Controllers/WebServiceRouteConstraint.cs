using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    /// <summary>
    /// Lets the WebService route match only paths that are the web qualified path of a process in
    /// one of the server's solutions, so every other path falls through to the default route.
    /// </summary>
    public class WebServiceRouteConstraint : IRouteConstraint
    {
        private const string PathParameterName = "webQualifiedPath";

        public const string Template = "{*" + PathParameterName + "}";

        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
        {
            var server = Api.Server.CurrentServer;
            if (server == null || !values.TryGetValue(PathParameterName, out var value) || value == null)
                return false;

            var webQualifiedPath = value.ToString();
            return server.Solutions.SelectMany(solution => solution.Processes).Any(process => process.WebQualifiedPath == webQualifiedPath);
        }
    }
}
