/*
 * Generates one set of random login values on construction: a verifier, a challenge derived from
 * it, and a separate state value, each fixed for the instance's life.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Lanmeno.Beltaro.Common.Sdk.Portal
{
    internal class LoginParameters
    {
        public LoginParameters()
        {
            CodeVerifier = CreateCodeVerifier();
            // Must run after CodeVerifier is set, since the challenge is the verifier's SHA-256
            // hash.
            CodeChallenge = CreateCodeChallenge(CodeVerifier);
            State = CreateStateParameter();
        }

        public string CodeVerifier { get; }
        public string CodeChallenge { get; }
        public string State { get; }

        static string CreateCodeVerifier()
        {
            return CreateRandomValue(32);
        }

        static string CreateCodeChallenge(string codeVerifier)
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.Default.GetBytes(codeVerifier));
                var sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                    sb.Append(bytes[i].ToString("x2"));

                // Each of the 32 hash bytes becomes two lowercase hex digits, giving 64
                // characters.
                return sb.ToString();
            }
        }

        static string CreateStateParameter()
        {
            return CreateRandomValue(5);
        }

        static string CreateRandomValue(int numberOfBytes)
        {
            using (var cryptoRandomDataGenerator = RandomNumberGenerator.Create())
            {
                var bytes = new byte[numberOfBytes];
                cryptoRandomDataGenerator.GetBytes(bytes);

                // Base64 with URL-safe substitutions and padding removed: 32 bytes give 43
                // characters, 5 bytes give 7.
                return Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').Replace("=", "");
            }
        }
    }
}
