/*
 * Logs a user in by issuing a signed JWT, pairing it with a fresh refresh token from TokenManager,
 * and recording the user in ApplicationUser's logged-in map under that JWT string. Login drives
 * the flow. GenerateAuthToken builds the one string that serves as the map key, as the AuthToken
 * inside the credential token and as the token returned to the caller, so all three stay linked by
 * it.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Lanmeno.Beltaro.Server.Api;
using Lanmeno.Beltaro.Server.Api.Security;
using Lanmeno.Beltaro.Server.Core.Models;
using Lanmeno.Beltaro.Server.Core.Security;

namespace Lanmeno.Beltaro.Server.Core.Helpers
{
    public class AuthenticationHelpers
    {
        /// <summary>
        /// Default JWT lifetime in minutes, used when no portal session expiry is passed.
        /// </summary>
        private const ushort TokenTimeoutMinutes = 30;

        internal static object Login(Api.Server server, Api.Security.User user, int? portalSessionExpiry = null)
        {
            var authToken = GenerateAuthToken(server, user, portalSessionExpiry);
            // The credential token keeps its own fixed 30-minute window inside CredentialToken;
            // that window does not follow portalSessionExpiry.
            var credentialToken = user.CreateCredentialToken(authToken);

            ApplicationUser.AddLoggedInUser(authToken, new ApplicationUser(user));

            // A later refresh must present this exact pair, because ValidateCredentialToken
            // matches the auth and refresh strings together.
            return new
            {
                authToken,
                refreshToken = credentialToken.RefreshToken
            };
        }

        private static string GenerateAuthToken(Api.Server server, Api.Security.User user, int? portalSessionExpiry = null)
        {
            var claims = new List<Claim> { new Claim(ClaimTypes.Name, user.UserName) };
            var tokenCredentials = new SigningCredentials(
                key: new SymmetricSecurityKey(key: Encoding.UTF8.GetBytes(server.Context.Info.InstallationId)),
                algorithm: SecurityAlgorithms.HmacSha256Signature);
            var tokenIssuer = "Beltaro Server";
            var tokenAudience = "Beltaro Server";

            // Expiry example: a portalSessionExpiry of 120 makes the token valid for two hours
            // from now, and null falls back to 30 minutes. The HMAC key is the UTF-8 bytes of the
            // installation id, so a validator must derive the same key to accept the token.
            var token = new JwtSecurityToken(
                issuer: tokenIssuer,
                audience: tokenAudience,
                claims: claims,
                notBefore: DateTime.UtcNow,
                expires: DateTime.UtcNow.AddMinutes(portalSessionExpiry ?? TokenTimeoutMinutes),
                signingCredentials: tokenCredentials);

            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
