using System;
using System.IO;
using System.Text.Json;
using Lanmeno.Licensing;
using Lanmeno.Beltaro.Installation.Data;

namespace Lanmeno.Beltaro.Installation.Settings
{
    /// <summary>
    /// Represents Lanmeno Beltaro settings.
    /// </summary>
    public class Settings : ISettings
    {
        /// <summary>
        /// Static, so saves from every Settings instance in the process are serialised, not just
        /// saves on one instance.
        /// </summary>
        private static readonly object lockObject = new();

        private readonly ILicenseManager licenseManager;
        private readonly string fileName;
        private string beltaroNuGetUri;
        private bool sendAnalytics;

        public Settings(IDataLocation data, ILicenseManager licenseManager)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            this.licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));

            this.fileName = Path.Combine(data.ApplicationDataPath, "Settings.json");

            this.CreateOrLoad();
        }

        /// <summary>
        /// Checks whether the license allows custom updates.
        /// </summary>
        /// <value>
        /// <c>true</c> means that the license allows the user to change the BeltaroNuGetUri setting; otherwise <c>false</c>.
        /// </value>
        public bool AllowCustomUpdates => this.licenseManager.GetPropertyValue("AllowCustomUpdates", false);

        /// <summary>
        /// Checks whether the license allows analytics to be disabled.
        /// </summary>
        /// <value>
        /// <c>true</c> means that the license allows the user to disable analytics; otherwise <c>false</c>.
        /// </value>
        public bool AllowDisableAnalytics => this.licenseManager.GetPropertyValue("AllowDisableAnalytics", false);

        /// <summary>
        /// Gets the default NuGet server URI.
        /// </summary>
        public string DefaultBeltaroNuGetUri => "https://nuget.vendor.example/beltaro6/api/v3/index.json";

        public string PluginUpdateRepository => "http://download.example/componentreleases/nuget";

        /// <summary>
        /// Gets a value indicating whether prerelease packages are allowed.
        /// </summary>
        public bool AllowPrereleasePackages => false;

        /// <summary>
        /// Gets or sets the Beltaro NuGet URI.
        /// </summary>
        /// <exception cref="System.NotSupportedException">License does not allow this operation</exception>
        /// <exception cref="System.Exception">Represents the error if value is not a valid URI</exception>
        public string BeltaroNuGetUri
        {
            // An empty stored value, or a license that does not allow custom updates, yields the
            // default URI, so a stored custom URI is ignored (but kept on disk) while the license
            // forbids it.
            get { return string.IsNullOrEmpty(this.beltaroNuGetUri) || !this.AllowCustomUpdates ? this.DefaultBeltaroNuGetUri : this.beltaroNuGetUri; }
            set
            {
                this.ValidateAllowCustomUpdates();
                // An empty or null value passes validation and later reads fall back to the
                // default URI.
                ValidateIsValidUri(nameof(this.BeltaroNuGetUri), value);
                this.beltaroNuGetUri = value;
            }
        }

        /// <summary>
        /// Checks whether the <see cref="BeltaroNuGetUri"/> value is to an offline package source (file share or local disk).
        /// </summary>
        public bool IsOfflinePackageSource => new Uri(this.BeltaroNuGetUri).IsFile;

        /// <summary>
        /// Gets or sets whether usage analytics should be sent.
        /// </summary>
        /// <exception cref="System.NotSupportedException">License does not allow this operation</exception>
        public bool SendAnalytics
        {
            // When the license does not allow disabling, this returns true whatever the stored
            // value is.
            get { return !this.AllowDisableAnalytics || this.sendAnalytics; /* always send if license doesn't allow user to disable */ }
            set
            {
                // The license check runs before assignment, so a refused set leaves the stored
                // value unchanged.
                this.ValidateAllowDisableAnalytics();
                this.sendAnalytics = value;
            }
        }

        private void ValidateAllowCustomUpdates()
        {
            if (!this.AllowCustomUpdates)
                throw new NotSupportedException("License does not allow this operation.");
        }

        private void ValidateAllowDisableAnalytics()
        {
            if (!this.AllowDisableAnalytics)
                throw new NotSupportedException("License does not allow this operation.");
        }

        private static void ValidateIsValidUri(string propertyName, string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue))
                return;

            try
            {
                // Only absolute URIs pass, since the string constructor rejects relative ones.
                _ = new Uri(propertyValue);
            }
            catch (Exception ex)
            {
                throw new Exception($"{propertyName} value [{propertyValue}] must be a valid URI.", ex);
            }
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        public void Save()
        {
            lock (lockObject)
            {
                // FileMode.Create truncates any existing file, so a failure while writing can
                // leave a partial file, which the next load treats as corrupt and replaces.
                using (FileStream file = File.Open(this.fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (Utf8JsonWriter writer = new(file, new JsonWriterOptions { Indented = true }))
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("beltaroNuGetUri");
                    // The raw stored value is written, not the license-filtered getter result, so
                    // a custom URI survives license changes.
                    writer.WriteStringValue(this.beltaroNuGetUri);
                    writer.WritePropertyName("sendAnalytics");
                    writer.WriteBooleanValue(this.sendAnalytics);
                    writer.WriteEndObject();
                }
            }
        }

        private void CreateOrLoad()
        {
            if (File.Exists(this.fileName))
            {
                try
                {
                    // Any exception while reading or parsing lands in the catch below and resets
                    // both settings to defaults.
                    this.Load();
                    return;
                }
                catch
                {
                    File.Delete(this.fileName); // Delete corrupted file
                }
            }

            this.beltaroNuGetUri = string.Empty;
            // Defaults are an empty URI, which reads back as the default URI, and analytics on.
            this.sendAnalytics = true;
            this.Save();
        }

        private void Load()
        {
            byte[] json = File.ReadAllBytes(this.fileName);
            Utf8JsonReader reader = new(json);
            // Properties are matched by name at any depth; unknown names are skipped, and a
            // missing name leaves its field at the type default (null URI, false analytics).
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    string propertyName = reader.GetString();
                    // Advances to the value token so GetString or GetBoolean reads the value
                    // rather than the name; a value of the wrong type throws and the file is
                    // treated as corrupt.
                    _ = reader.Read();

                    switch (propertyName)
                    {
                        case "beltaroNuGetUri":
                            this.beltaroNuGetUri = reader.GetString();
                            break;
                        case "sendAnalytics":
                            this.sendAnalytics = reader.GetBoolean();
                            break;
                    }
                }
            }
        }
    }
}
