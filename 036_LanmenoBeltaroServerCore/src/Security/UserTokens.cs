/*
 * Holds one user's credential tokens and reset tokens in two hash sets. Credential methods take
 * only the credential lock and reset methods only the reset lock, so the two kinds of work for one
 * user never block each other. Tokens are created, matched and removed here, and TokenManager
 * picks the instance by user name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Server.Core.Security
{
    /// <summary>
    /// Token sets for one user; each set is locked on itself.
    /// </summary>
    internal class UserTokens
    {
        private readonly HashSet<CredentialToken> credentialTokens;
        private readonly HashSet<PasswordResetToken> passwordResetTokens;

        public UserTokens(string userName)
        {
            UserName = userName;
            credentialTokens = new HashSet<CredentialToken>();
            passwordResetTokens = new HashSet<PasswordResetToken>();
        }

        public string UserName { get; }

        public CredentialToken CreateCredentialToken(string authToken)
        {
            // The token is built outside the lock; only the set update needs it.
            var token = new CredentialToken(authToken);
            lock (credentialTokens)
            {
                credentialTokens.Add(token);
            }

            return token;
        }

        public bool ValidateCredentialToken(string authToken, string refreshToken)
        {
            lock (credentialTokens)
            {
                // True when any stored token matches both strings and is still inside its
                // 30-minute window; expired tokens stay in the set but never match.
                return credentialTokens.Any(token => token.Validate(authToken, refreshToken));
            }
        }

        public void RemoveCredentialToken(string authToken, string refreshToken)
        {
            lock (credentialTokens)
            {
                // SingleOrDefault throws if two stored tokens share both strings.
                var token = credentialTokens.SingleOrDefault(token => token.AuthToken == authToken && token.RefreshToken == refreshToken);
                if (token != null)
                {
                    credentialTokens.Remove(token);
                }
            }
        }

        public PasswordResetToken CreatePasswordResetToken()
        {
            var token = new PasswordResetToken();
            lock (passwordResetTokens)
            {
                passwordResetTokens.Add(token);
            }

            return token;
        }

        public PasswordResetToken GetPasswordResetToken(string token)
        {
            lock (passwordResetTokens)
            {
                // The match is an ordinal string comparison, and the result is null when no token
                // matches.
                return passwordResetTokens.SingleOrDefault(t => t.Token.Equals(token));
            }
        }

        public void RemovePasswordResetToken(string token)
        {
            lock (passwordResetTokens)
            {
                // GetPasswordResetToken takes the same lock again on the thread that already holds
                // it, which a C# lock allows.
                var passwordResetToken = GetPasswordResetToken(token);
                if (passwordResetToken != null)
                {
                    passwordResetTokens.Remove(passwordResetToken);
                }
            }
        }
    }
}
