/*
 * Process-wide token store holding one UserTokens entry per user name. GetOrAdd creates each entry
 * lazily under lockObject, and each entry guards its own sets. The extension methods on User route
 * credential and reset token work to that user's entry. GetPasswordResetToken searches every
 * entry, because a reset request carries only the token string.
 */
namespace Lanmeno.Beltaro.Server.Core.Security
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using Lanmeno.Beltaro.Server.Api.Security;

    internal static class TokenManager
    {
        private static readonly object lockObject = new object();
        private static readonly UserTokensCollection userTokensCollection = new UserTokensCollection();

        public static CredentialToken CreateCredentialToken(this User user, string authToken)
        {
            var userTokens = GetOrAdd(user);
            return userTokens.CreateCredentialToken(authToken);
        }

        public static bool ValidateCredentialToken(this User user, string authToken, string refreshToken)
        {
            // Validating or removing for a user who has no entry yet creates an empty one, so
            // validation then returns false.
            var userTokens = GetOrAdd(user);
            return userTokens.ValidateCredentialToken(authToken, refreshToken);
        }

        public static void RemoveCredentialToken(this User user, string authToken, string refreshToken)
        {
            var userTokens = GetOrAdd(user);
            userTokens.RemoveCredentialToken(authToken, refreshToken);
        }

        public static PasswordResetToken CreatePasswordResetToken(this User user)
        {
            var userTokens = GetOrAdd(user);
            return userTokens.CreatePasswordResetToken();
        }

        public static void RemovePasswordResetToken(this User user, string token)
        {
            var userTokens = GetOrAdd(user);
            userTokens.RemovePasswordResetToken(token);
        }

        public static (string userName, PasswordResetToken token) GetPasswordResetToken(string token)
        {
            // Copy the collection under lockObject so a concurrent GetOrAdd cannot change it
            // during this loop.
            UserTokens[] snapshot;
            lock (lockObject)
            {
                snapshot = userTokensCollection.ToArray();
            }

            // The first user whose set holds the token wins. The scan runs outside lockObject, so
            // only each UserTokens lock guards its own lookup.
            foreach (var userTokens in snapshot)
            {
                var passwordResetToken = userTokens.GetPasswordResetToken(token);
                if (passwordResetToken != null)
                {
                    return (userTokens.UserName, passwordResetToken);
                }
            }

            return default;
        }

        /// <summary>
        /// Returns true for any known token, expired or not, and isExpired reports the age check.
        /// Example: a token issued 61 minutes ago gives true with isExpired true, while an unknown
        /// string gives false with isExpired false.
        /// </summary>
        public static bool IsValidPasswordResetToken(string token, out bool isExpired)
        {
            isExpired = false;

            var passwordResetToken = GetPasswordResetToken(token);
            if (passwordResetToken.Equals(default((string, PasswordResetToken))))
            {
                return false;
            }

            isExpired = !passwordResetToken.token.IsValid;

            return true;
        }

        private static UserTokens GetOrAdd(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            lock (lockObject)
            {
                // Keys compare ordinally and by case, so names that differ only in case get
                // separate entries.
                if (!userTokensCollection.Contains(user.UserName))
                {
                    userTokensCollection.Add(new UserTokens(user.UserName));
                }

                return userTokensCollection[user.UserName];
            }
        }
    }
}
