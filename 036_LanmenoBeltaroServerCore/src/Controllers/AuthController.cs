using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Lanmeno.Beltaro.Server.Core.Helpers;

namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    /// <summary>
    /// Signs users in: the designer posts its user name and password (multipart form) to
    /// api/auth/login before it uploads a solution, and sends the returned token as a bearer
    /// token to the API and the event hub.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class AuthController : BaseController
    {
        public AuthController(Api.Server server)
            : base(server)
        {
        }

        [HttpPost]
        [AllowAnonymous]
        public IActionResult Login([FromForm] string username, [FromForm] string password)
        {
            var user = BeltaroServer.Login(username, password);
            if (user == null)
                return Unauthorized();

            dynamic tokens = AuthenticationHelpers.Login(BeltaroServer, user);
            return Ok(new { token = (string)tokens.authToken, refreshToken = (string)tokens.refreshToken });
        }
    }
}
