// Stand-in for System.Security.Cryptography.ProtectedData (Windows DPAPI, CryptProtectData and
// CryptUnprotectData), which throws PlatformNotSupportedException outside Windows. It encrypts
// with AES-GCM under a random 256-bit key kept in a file per scope: the user's data folder for
// CurrentUser, the machine's data folder for LocalMachine. The optional entropy is bound as
// associated data, so unprotecting with other entropy or another scope's key fails with a
// CryptographicException, as DPAPI does.

using System.IO;

namespace System.Security.Cryptography
{
    public static class ProtectedData
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int KeySize = 32;

        private static readonly object keyLock = new object();

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            ArgumentNullException.ThrowIfNull(userData);

            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var cipherText = new byte[userData.Length];
            var tag = new byte[TagSize];
            using (var aes = new AesGcm(GetKey(scope), TagSize))
                aes.Encrypt(nonce, userData, cipherText, tag, optionalEntropy);

            // Layout: nonce | tag | cipher text.
            var result = new byte[NonceSize + TagSize + cipherText.Length];
            nonce.CopyTo(result, 0);
            tag.CopyTo(result, NonceSize);
            cipherText.CopyTo(result, NonceSize + TagSize);
            return result;
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            ArgumentNullException.ThrowIfNull(encryptedData);
            if (encryptedData.Length < NonceSize + TagSize)
                throw new CryptographicException("The data is invalid.");

            var nonce = encryptedData.AsSpan(0, NonceSize);
            var tag = encryptedData.AsSpan(NonceSize, TagSize);
            var cipherText = encryptedData.AsSpan(NonceSize + TagSize);
            var plainText = new byte[cipherText.Length];
            using (var aes = new AesGcm(GetKey(scope), TagSize))
                aes.Decrypt(nonce, cipherText, tag, plainText, optionalEntropy);
            return plainText;
        }

        private static byte[] GetKey(DataProtectionScope scope)
        {
            var folder = Path.Combine(Environment.GetFolderPath(scope == DataProtectionScope.LocalMachine
                    ? Environment.SpecialFolder.CommonApplicationData
                    : Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "ProtectedData");
            var keyFilePath = Path.Combine(folder, $"{scope}.key");

            lock (keyLock)
            {
                if (File.Exists(keyFilePath))
                    return File.ReadAllBytes(keyFilePath);

                Directory.CreateDirectory(folder);
                var key = RandomNumberGenerator.GetBytes(KeySize);
                try
                {
                    // CreateNew: when another process wrote the key first, its key is used.
                    using (var stream = new FileStream(keyFilePath, new FileStreamOptions
                    {
                        Mode = FileMode.CreateNew,
                        Access = FileAccess.Write,
                        // Like DPAPI's machine scope, any user of the machine may read the machine key.
                        UnixCreateMode = OperatingSystem.IsWindows() ? null : scope == DataProtectionScope.LocalMachine
                            ? UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead
                            : UnixFileMode.UserRead | UnixFileMode.UserWrite
                    }))
                        stream.Write(key, 0, key.Length);
                    return key;
                }
                catch (IOException) when (File.Exists(keyFilePath))
                {
                    return File.ReadAllBytes(keyFilePath);
                }
            }
        }
    }
}
