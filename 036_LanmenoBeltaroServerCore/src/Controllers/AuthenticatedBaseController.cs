using Microsoft.AspNetCore.Authorization;
using Microsoft.Net.Http.Headers;
using Lanmeno.Beltaro.Server.Core.Models;

namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    /// <summary>
    /// Base of the controllers that need a signed-in user: requests must carry a valid bearer
    /// token, and ApplicationUser is the user that token was issued to at login.
    /// </summary>
    [Authorize]
    public abstract class AuthenticatedBaseController : BaseController
    {
        private const string BearerPrefix = "Bearer ";

        protected AuthenticatedBaseController(Api.Server server)
            : base(server)
        {
        }

        /// <summary>
        /// Null when the token was not issued by this server run (logged-in users are kept in
        /// memory only).
        /// </summary>
        protected ApplicationUser ApplicationUser
        {
            get
            {
                string authorization = Request.Headers[HeaderNames.Authorization];
                if (authorization == null || !authorization.StartsWith(BearerPrefix))
                    return null;

                return ApplicationUser.GetLoggedInUser(authorization.Substring(BearerPrefix.Length).Trim());
            }
        }
    }
}
