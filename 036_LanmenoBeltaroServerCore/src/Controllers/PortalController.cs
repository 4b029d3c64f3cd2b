/*
 * Lets a server that is linked to a portal sign users in and out through that portal, and tells
 * the client whether a portal is in use and where it is. AuthenticateForPortalDeploy sends the
 * caller's API key to the portal's authorize endpoint and turns the returned name into a logged-in
 * portal user. The login, logout and URL actions refuse, or return null, unless
 * BeltaroServer.UsingPortal is set.
 */
namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    using Microsoft.AspNetCore.Mvc;
    using System;
    using System.Net.Http;
    using System.Text.Json;
    using System.Threading.Tasks;
    using Lanmeno.Beltaro.Common.Sdk.Portal;
    using Lanmeno.Beltaro.Server.Api;
    using Lanmeno.Beltaro.Server.Api.Security;
    using Lanmeno.Beltaro.Server.Core.Helpers;
    using Lanmeno.Beltaro.Server.Core.Models;
    using Lanmeno.Beltaro.Server.Core.Security;

    [Route("api/[controller]/[action]")]
    public class PortalController : BaseController
    {
        public PortalController(Server server)
            : base(server)
        {
        }

        [HttpGet("{serverId}")]
        public async Task<object> AuthenticateForPortalDeploy(string serverId)
        {
            var apiKey = HttpContext.Request.Headers["X-API-KEY"];
            if (apiKey.ToString() == null) return Unauthorized();

            try
            {
                // Any failure in the round trip ends in the catch below as 401: a non-success
                // status, a body that is not JSON, or a missing FirstName or LastName.
                using (var client = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, GetPortalAuthorizationUrl(serverId));

                    request.Headers.Add("X-API-KEY", apiKey.ToString());
                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();

                    var responseStream = await response.Content.ReadAsStreamAsync();

                    var responseAsString = new System.IO.StreamReader(responseStream).ReadToEnd();
                    var result = (JsonElement)System.Text.Json.JsonSerializer.Deserialize<object>(responseAsString);
                    var firstname = result.GetProperty("FirstName").GetString();
                    var lastname = result.GetProperty("LastName").GetString();

                    // The user name joins both properties with one space, so FirstName "X" and
                    // LastName "Y" give "X Y".
                    var portalUser = Lanmeno.Beltaro.Server.Api.Security.User.CreatePortalUser($"{firstname} {lastname}");

                    return Ok(AuthenticationHelpers.Login(BeltaroServer, portalUser));
                }
            }
            catch
            {
                return Unauthorized();
            }

        }

        [HttpPost]
        public IActionResult LoginPortalUser(string username, string sessionExpiry)
        {
            if (!BeltaroServer.UsingPortal) return BadRequest("Authentication failed. Not a portal server.");

            var portalUser = Lanmeno.Beltaro.Server.Api.Security.User.CreatePortalUser(username);

            // sessionExpiry arrives as text and goes through int.Parse, so an empty or non-numeric
            // value throws rather than returning BadRequest.
            return Ok(AuthenticationHelpers.Login(BeltaroServer, portalUser, int.Parse(sessionExpiry)));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult LogoutPortalUser(string authToken, string refreshToken)
        {
            if (!BeltaroServer.UsingPortal) return BadRequest();

            // The user is read before RemoveUser drops the session entry, so it is still at hand
            // for removing the credential tokens.
            var user = ApplicationUser.GetLoggedInUser(authToken).User;

            ApplicationUser.RemoveUser(authToken);
            TokenManager.RemoveCredentialToken(user, authToken, refreshToken);

            return Ok();
        }

        [HttpGet]
        public bool GetUsePortalSetting()
        {
            return BeltaroServer.UsingPortal;
        }

        [HttpGet]
        public string GetPortalBaseUrl()
        {
            if (!BeltaroServer.UsingPortal) return null;
            return GetPortalUrl();
        }

        [HttpGet]
        public string GetPortalLoginUrl()
        {
            if (!BeltaroServer.UsingPortal) return null;

            var portalUrl = GetPortalUrl();

            // %23 is the encoded '#', so the portal sends the browser back to the client route
            // #/portalAuthCallback on this request's scheme and host.
            var serverCallbackUrl = $@"{Request.Scheme}://{Request.Host}/%23/portalAuthCallback";

            var portalLoginUrl = PortalUrls.CreateServerLoginUrl(portalUrl, serverCallbackUrl);

            return portalLoginUrl;
        }

        private string GetPortalUrl()
        {
            return PortalUrls.GetBaseUrlForServer(BeltaroServer.IsVNext, BeltaroServer.ServerPortalUrl);
        }

        private string GetPortalAuthorizationUrl(string serverId)
        {
            // "authorize" is appended to the base URL with no separator, so the base URL must end
            // with one for the path to be right.
            return $@"{PortalUrls.GetBaseUrlForServer(BeltaroServer.IsVNext, BeltaroServer.ServerPortalUrl)}authorize?serverId={serverId}";
        }
    }
}
