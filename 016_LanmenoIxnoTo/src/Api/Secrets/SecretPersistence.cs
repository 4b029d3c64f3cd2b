using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence;

namespace Lanmeno.IxnoTo.Api.Secrets
{
    /// <summary>
	/// Encrypted secret persistence class. Secrets are stored in the same directory as the normal designer user settings. 
	/// </summary>
	public class SecretPersistence : ISecretLoader, ISecretSaver
    {
        private class Secret
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        // lock object for thread safety
        private static readonly object lockObject = new object();

        // name of the config file for secrets
        private readonly string secretsConfigFile;


        public SecretPersistence(IApplicationContext context)
        {
            secretsConfigFile = Path.Combine(context.Data.UserDataPath, "IxnoTo.SolutionSecrets.config");
        }

        /// <summary>
        /// Load the secret with the specified name.
        /// If not found, an empty string is returned
        /// </summary>
        /// <param name="name">Name of the secret to load</param>
        public string Load(string name)
        {
            // The lock is static, so every instance shares it and loads and saves within one
            // process never interleave.
            lock (lockObject)
            {
                // A missing name yields an empty string, never null.
                try
                {
                    return LoadSecrets().FirstOrDefault(s => s.Name.Equals(name))?.Value ?? string.Empty;
                }
                catch
                {
                    // An unreadable secrets file also yields an empty string.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Save the secret with specified name.
        /// </summary>
        public void Save(string name, string value)
        {
            lock (lockObject)
            {
                // Save rewrites the whole file: it reads every secret, changes or adds one, and
                // writes the full list back.
                var secrets = LoadSecrets();
                // if the secret already exists, we update it
                var secret = secrets.FirstOrDefault(s => s.Name.Equals(name));
                if (secret != null)
                {
                    secret.Value = value;
                }
                else
                {
                    secrets.Add(new Secret { Name = name, Value = value });
                }

                SaveSecrets(secrets);
            }
        }

        // loads secrets from the config file
        private List<Secret> LoadSecrets()
        {
            // No file yet means no secrets have been saved.
            if (!File.Exists(secretsConfigFile))
            {
                return new List<Secret>();
            }

            try
            {
                var encryptedData = File.ReadAllBytes(secretsConfigFile);
                // CurrentUser scope ties the data to the current user account, and no extra
                // entropy is used.
                var decryptedData = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
                var json = System.Text.Encoding.UTF8.GetString(decryptedData);

                return JsonSerializer.Deserialize<List<Secret>>(json);
            }
            catch (Exception ex) when (ex is not IOException and not UnauthorizedAccessException)
            {
                // A decryption or JSON failure gives an empty list, so a later Save replaces the
                // undecryptable file; a read failure is passed on, so Save never replaces a file
                // it could not read.
                return new List<Secret>();
            }
        }

        // saves secrets to the config file
        private void SaveSecrets(List<Secret> secrets)
        {
            var json = JsonSerializer.Serialize(secrets);
            var encryptedData = ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(secretsConfigFile, encryptedData);
        }
    }

}
