using System;
using System.Security.Cryptography;
using System.Text;

namespace Lanmeno.Beltaro.Persistence.Helpers
{
    /// <summary>
    /// Helper methods to encrypt and decrypt data.
    /// </summary>
    internal static class EncryptionHelpers
    {
        /// <summary>
        /// Encrypt a string.
        /// </summary>
        /// <param name="value">The data to encrypt.</param>
        /// <param name="salt">The value used to salt the encrytion.</param>
        /// <param name="protectionScope">Specifies the scope of encryption.</param>
        /// <returns>Encrypted string.</returns>
        public static string EncryptString(string value, string salt, DataProtectionScope protectionScope)
        {
            // convert the unencrypted value and the salt to byte[]
            byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(value);
            // The salt becomes the optional entropy, so the same salt and scope are needed to
            // decrypt. A null value or salt throws here.
            byte[] saltBytes = System.Text.Encoding.UTF8.GetBytes(salt);

            // encrypt and return the string.
            byte[] encryptedValue = ProtectedData.Protect(valueBytes, saltBytes, protectionScope);
            // Base64 text so the result fits a TEXT column.
            return Convert.ToBase64String(encryptedValue);
        }

        /// <summary>
        /// Decrypt a string.  If the string cannot be decrypted empty string will be returned.
        /// </summary>
        /// <param name="value">The data to decrypt.</param>
        /// <param name="salt">The value used to salt the encrytion.</param>
        /// <param name="protectionScope">Specifies the scope of encryption.</param>
        /// <returns>Decrypted string.</returns>
        public static string DecryptString(string value, string salt, DataProtectionScope protectionScope)
        {
            // if the value is null of empty, return empty string.
            if (string.IsNullOrEmpty(value))
            {
                // An empty stored value reads back as empty, just like an undecryptable one.
                return string.Empty;
            }

            // convert the value to decrypt to byte[]
            byte[] encryptedValueBytes = Convert.FromBase64String(value);
            byte[] saltBytes = Encoding.UTF8.GetBytes(salt);

            try
            {
                // decrypt the value and return it.
                byte[] value1Bytes = ProtectedData.Unprotect(encryptedValueBytes, saltBytes, protectionScope);
                return Encoding.UTF8.GetString(value1Bytes);
            }
            catch (CryptographicException)
            {
                // if the value cannot be decrypted, return empty string.
                return string.Empty;
            }
        }
    }
}
