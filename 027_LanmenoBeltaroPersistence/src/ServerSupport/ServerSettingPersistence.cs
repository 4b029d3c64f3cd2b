/*
 * Saves server settings as a JSON array in one file and loads them back, encrypting secret values
 * with Windows DPAPI for the current user. Save maps each setting to the private SettingModel,
 * where ToModel encrypts secrets, and writes the list; Load reads the list and ToSetting decrypts
 * and rebuilds each setting. An empty save removes the file and a missing file loads as an empty
 * list, so the two calls mirror each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Lanmeno.Beltaro.Persistence.ServerSupport
{
    /// <summary>
    /// Supports persisting server settings in a .json text-file.
    /// </summary>
    public static class ServerSettingPersistence
    {
        /// <summary>
        /// Save the coll of <see cref="PersistenceSetting"/> in a file.
        /// </summary>
        public static void Save(string settingsFilePath, IEnumerable<PersistenceSetting> settings)
        {
            // Materialized once so the emptiness check and the write do not enumerate the caller's
            // sequence twice.
            var settingsArray = settings.ToArray();
            if (!settingsArray.Any())
            {
                // Saving nothing deletes any existing file instead of writing an empty array; Load
                // then reports no settings.
                DeleteSettingsFile(settingsFilePath);
                return;
            }

            WriteSettingsFile(settingsFilePath, settingsArray.Select(s => s.ToModel()));
        }

        /// <summary>
        /// Loads the settings from a settings file.
        /// </summary>
        public static IReadOnlyList<PersistenceSetting> Load(string settingsFilePath)
        {
            if (!File.Exists(settingsFilePath))
            {
                // No file means nothing was saved, so an empty list is returned rather than an
                // exception.
                return new List<PersistenceSetting>(0);
            }

            using var fileReader = new StreamReader(settingsFilePath);
            var text = fileReader.ReadToEnd();
            var settings = JsonSerializer.Deserialize<List<SettingModel>>(text);
            return settings.Select(model => model.ToSetting()).ToList();
        }

        private static void DeleteSettingsFile(string settingsFilePath)
        {
            if (File.Exists(settingsFilePath))
            {
                File.Delete(settingsFilePath);
            }
        }

        private static void WriteSettingsFile(string path, IEnumerable<SettingModel> settings)
        {
            string serializedSettings = JsonSerializer.Serialize(settings.ToList());
            // StreamWriter on a path overwrites an existing file, so each save replaces all
            // earlier contents.
            using var fileWriter = new StreamWriter(path);
            fileWriter.Write(serializedSettings);
        }

        private static SettingModel ToModel(this PersistenceSetting setting)
        {
            string EncryptValueIfSecret()
            {
                // Only secret values are encrypted; IsSecret is stored beside the value so
                // ToSetting knows whether to decrypt.
                return setting.IsSecret ? Encrypt(setting.Value) : setting.Value;
            }

            return new SettingModel
            {
                SolutionFileTypeId = setting.SolutionFileTypeId,
                Id = setting.Id,
                Name = setting.Name,
                Value = EncryptValueIfSecret(),
                IsSecret = setting.IsSecret
            };
        }

        private static PersistenceSetting ToSetting(this SettingModel model)
        {
            string DecryptValueIfSecret()
            {
                return model.IsSecret ? Decrypt(model.Value) : model.Value;
            }

            return PersistenceSetting.Create(model.SolutionFileTypeId, model.Id, model.Name, DecryptValueIfSecret(), model.IsSecret);
        }

        private static string Encrypt(string secret)
        {
            var secretBytes = Encoding.UTF8.GetBytes(secret);
            // CurrentUser scope ties the ciphertext to the Windows account that saved it;
            // Unprotect under another account throws, so Load fails for a file holding secrets
            // saved by someone else.
            var encrypted = ProtectedData.Protect(secretBytes, null, DataProtectionScope.CurrentUser);
            // Base64 lets the binary ciphertext be stored as a JSON string.
            return Convert.ToBase64String(encrypted);
        }

        private static string Decrypt(string encrypted)
        {
            var encryptedBytes = Convert.FromBase64String(encrypted);
            var decrypted = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(decrypted);
        }

        private sealed class SettingModel
        {
            public string SolutionFileTypeId { get; set; }
            public string Id { get; set; }
            public string Name { get; set; }
            public string Value { get; set; }
            public bool IsSecret { get; set; }
        }
    }
}
