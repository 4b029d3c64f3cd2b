/*
 * Holds the UI's saved settings and gives each one a default, so a new instance stands for a first
 * run. Only the server list goes through the nested converter. The converter turns the list into
 * JSON and encrypts those bytes with the Windows data protection API for the current user. It
 * stores the result as one Base64 string, and reading reverses these steps.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.IxnoTo.Themes;

namespace Lanmeno.IxnoTo.UI.Configuration
{
    internal sealed class ConfigurationValues
    {
        public ConfigurationValues()
        {
            RecentSolutionFilePaths = Array.Empty<string>();
            Servers = Array.Empty<Server>();
            LastDeployedServerName = string.Empty;
            ShowBlankSlateServiceEventPopup = true;
            IsAddPluginsAnimationEnabled = true;
            DefaultSolutionDirectory = string.Empty;
            // The theme is stored as the enum member's name text, so the default is the Dark
            // member's name.
            Theme = IxnoToTheme.Dark.ToString();
        }

        public string[] RecentSolutionFilePaths { get; set; }

        /// <summary>
        /// This is written as an encrypted Base64 string rather than a JSON array, so a file
        /// written by another Windows user cannot be read back.
        /// </summary>
        [JsonConverter(typeof(ProtectConverter<Server[]>))]
        public Server[] Servers { get; set; }

        public string LastDeployedServerName { get; set; }

        public bool ShowBlankSlateServiceEventPopup { get; set; }

        public bool IsAddPluginsAnimationEnabled { get; set; }

        public string DefaultSolutionDirectory { get; set; }

        public string Theme { get; set; }

        /// <summary>
        /// JSON converter that encrypts and decrypt a value.
        /// </summary>
        /// <typeparam name="T">Type of value to convert.</typeparam>
        private class ProtectConverter<T> : JsonConverter<T>
        {
            /// <summary>
            /// The same bytes are passed to Protect and Unprotect, and decryption fails if they
            /// differ.
            /// </summary>
            private static readonly byte[] entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

            public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                byte[] data = ProtectedData.Unprotect(reader.GetBytesFromBase64(), entropy, DataProtectionScope.CurrentUser);
                // The decrypted JSON is parsed with the same serializer options that Write used.
                return JsonSerializer.Deserialize<T>(Encoding.UTF8.GetString(data), options);
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                byte[] data = JsonSerializer.SerializeToUtf8Bytes(value, options);
                byte[] protectedData = ProtectedData.Protect(data, entropy, DataProtectionScope.CurrentUser);
                writer.WriteBase64StringValue(protectedData);
            }
        }
    }
}
