/*
 * Pairs an auth token with a random refresh token and an issue time, and stays valid for 30
 * minutes. Validate needs both strings to match and the window to be open. Equals and GetHashCode
 * use all three values, so tokens can be kept in a HashSet.
 */
using System;
using System.Security.Cryptography;

namespace Lanmeno.Beltaro.Server.Core.Security
{
    internal class CredentialToken
    {
        private const int TokenValidMinutes = 30;
        private readonly DateTimeOffset issuedDate;

        public CredentialToken(string authToken)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                throw new ArgumentNullException("authToken");
            }

            AuthToken = authToken;
            RefreshToken = CreateRefreshToken();
            issuedDate = DateTimeOffset.UtcNow;
        }

        public string AuthToken { get; }

        public string RefreshToken { get; }

        public bool IsValid
        {
            // The bound is inclusive: a token exactly 30 minutes old still counts as valid.
            get { return (DateTimeOffset.UtcNow - issuedDate) <= TimeSpan.FromMinutes(TokenValidMinutes); }
        }

        public bool Validate(string authToken, string refreshToken)
        {
            return
                AuthToken.Equals(authToken, StringComparison.InvariantCulture) &&
                RefreshToken.Equals(refreshToken, StringComparison.InvariantCulture) &&
                IsValid;
        }

        public override int GetHashCode()
        {
            // Equal tokens share all three values, so they yield the same hash.
            return AuthToken.GetHashCode() ^ RefreshToken.GetHashCode() ^ issuedDate.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var token = obj as CredentialToken;
            if (token == null)
            {
                return false;
            }

            if (ReferenceEquals(this, token))
            {
                return true;
            }

            return
                AuthToken.Equals(token.AuthToken, StringComparison.Ordinal) &&
                RefreshToken.Equals(token.RefreshToken, StringComparison.Ordinal) &&
                issuedDate.EqualsExact(token.issuedDate);
        }

        private static string CreateRefreshToken()
        {
            using (var cryptoRandomDataGenerator = RandomNumberGenerator.Create())
            {
                // 32 random bytes encode to a 44-character Base64 string that ends in one '='.
                var randomBytes = new byte[32];
                cryptoRandomDataGenerator.GetBytes(randomBytes);

                return Convert.ToBase64String(randomBytes);
            }
        }
    }
}
