/*
 * A reset token string built from a new GUID and valid for 60 minutes from construction; two
 * tokens are equal when the string and the exact issue time both match.
 */
using System;

namespace Lanmeno.Beltaro.Server.Core.Security
{
    internal class PasswordResetToken
    {
        private const int tokenValidMinutes = 60;
        private readonly DateTimeOffset issuedDate;

        public PasswordResetToken()
        {
            // Format N gives 32 hexadecimal digits with no hyphens.
            Token = Guid.NewGuid().ToString("N");
            issuedDate = DateTimeOffset.UtcNow;
        }

        public string Token { get; }

        public bool IsValid
        {
            // A token exactly 60 minutes old still counts as valid.
            get { return (DateTimeOffset.UtcNow - issuedDate) <= TimeSpan.FromMinutes(tokenValidMinutes); }
        }

        public override int GetHashCode()
        {
            // The constant only shifts the hash; equal tokens still produce matching values.
            return 31 ^ Token.GetHashCode() ^ issuedDate.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var token = obj as PasswordResetToken;
            if (token == null)
            {
                return false;
            }

            if (ReferenceEquals(this, token))
            {
                return true;
            }

            return
                Token.Equals(token.Token) &&
                issuedDate.EqualsExact(token.issuedDate);
        }
    }
}
