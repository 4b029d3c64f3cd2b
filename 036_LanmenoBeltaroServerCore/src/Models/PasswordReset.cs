/*
 * Resets a user's password from a reset token. It checks that both password fields are present and
 * match, then finds the token by searching every user through TokenManager. It then checks the
 * token's 60-minute window, resets the password and discards the token.
 */
using System;
using Lanmeno.Beltaro.Server.Api;
using Lanmeno.Beltaro.Server.Api.Security;
using Lanmeno.Beltaro.Server.Core.Security;

namespace Lanmeno.Beltaro.Server.Core.Models
{
    public class PasswordReset
    {
        public string Password { get; set; }

        public string PasswordConfirmation { get; set; }

        public string ResetToken { get; set; }

        internal void Reset(Api.Server server)
        {
            if (string.IsNullOrEmpty(Password))
            {
                throw new ArgumentNullException("Password");
            }

            if (string.IsNullOrWhiteSpace(PasswordConfirmation))
            {
                throw new ArgumentNullException("PasswordConfirmation");
            }

            if (!Password.Equals(PasswordConfirmation, StringComparison.InvariantCulture))
            {
                throw new ArgumentException("Passwords do not match.");
            }

            var token = TokenManager.GetPasswordResetToken(ResetToken);
            // GetPasswordResetToken returns the default pair (null, null) when no user holds the
            // token.
            if (token.Equals(default((string, PasswordResetToken))))
            {
                throw new Exception("Invalid reset token.");
            }

            if (!token.token.IsValid)
            {
                throw new Exception("Token is expired.");
            }

            var user = server.GetUserByUsername(token.userName);
            if (user == null)
            {
                throw new Exception("Invalid user specified.");
            }

            // The token is removed only after ResetPassword returns, so a reset that fails leaves
            // the token usable until it expires.
            server.ResetPassword(user.UserName, Password, user);
            TokenManager.RemovePasswordResetToken(user, ResetToken);
        }
    }
}
