using System;
using System.Diagnostics;
using System.IO;
using Lanmeno.Beltaro.Installation.License;

namespace Lanmeno.Licensing
{
    /// <summary>
    /// Loads and replaces the license file kept in an application data folder, and answers
    /// property lookups against it.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private readonly string productName;
        private readonly string applicationType;
        private readonly string licenseFilePath;
        private readonly Action<TraceLevel, string> logger;
        private readonly bool throwOnError;
        private License currentLicense;

        /// <summary>
        /// Creates an instance of the <see cref="LicenseManager"/> class.
        /// </summary>
        /// <param name="productName">Name of the product the license is for.</param>
        /// <param name="applicationType">Type of the application the license is for.</param>
        /// <param name="dataPath">Folder that holds the license file.</param>
        /// <param name="logger">Receives the errors met while reading the license file.</param>
        /// <param name="throwOnError"><c>true</c> to throw when the license file cannot be read; <c>false</c> to log the error.</param>
        public LicenseManager(string productName, string applicationType, string dataPath, Action<TraceLevel, string> logger, bool throwOnError)
        {
            this.productName = productName;
            this.applicationType = applicationType;
            // The same file name as the older Installation.License.LicenseManager.
            this.licenseFilePath = Path.Combine(dataPath, "Licenses.data");
            this.logger = logger;
            this.throwOnError = throwOnError;
        }

        /// <summary>
        /// Gets the installed license, or <c>null</c> when the license file is missing or holds no
        /// valid license.
        /// </summary>
        public License CurrentLicense => this.LoadLicense(this.throwOnError);

        /// <summary>
        /// Checks whether the license is expired.
        /// </summary>
        /// <param name="throwOnError"><c>true</c> to throw when the license file cannot be read; <c>false</c> to log the error.</param>
        /// <returns><c>true</c> when no valid license is in force; otherwise <c>false</c>.</returns>
        public bool IsExpired(bool throwOnError)
        {
            // The signed license carries no end date, so only a missing or refused license is
            // out of force.
            return this.LoadLicense(throwOnError) == null;
        }

        /// <summary>
        /// Gets the value of a license property.
        /// </summary>
        /// <typeparam name="T">Expected type of the value.</typeparam>
        /// <param name="propertyName">Name of the license property.</param>
        /// <param name="defaultValue">Value to return if there is no license or the license lacks the property.</param>
        /// <returns>The property value.</returns>
        public T GetPropertyValue<T>(string propertyName, T defaultValue)
        {
            License license = this.CurrentLicense;
            return license == null ? defaultValue : license.GetPropertyValue(propertyName, defaultValue);
        }

        /// <summary>
        /// Checks and installs a signed license, replacing the current one.
        /// </summary>
        /// <param name="signedLicense">The signed license text.</param>
        /// <exception cref="System.Exception">The license is not valid.</exception>
        public void UpdateLicense(string signedLicense)
        {
            // Create throws on an invalid license before anything is written, keeping the old file
            // and license.
            License license = License.Create(signedLicense);
            File.WriteAllText(this.licenseFilePath, signedLicense);
            this.currentLicense = license;
        }

        private License LoadLicense(bool throwOnError)
        {
            // A failed load leaves currentLicense null, so every later read retries the file.
            if (this.currentLicense == null && File.Exists(this.licenseFilePath))
            {
                try
                {
                    using (var stream = File.Open(this.licenseFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        this.currentLicense = License.Create(reader.ReadToEnd());
                    }
                }
                catch (Exception ex)
                {
                    if (throwOnError)
                        throw;

                    this.logger?.Invoke(TraceLevel.Error, $"Cannot load the {this.productName} {this.applicationType} license [{this.licenseFilePath}]: {ex.Message}");
                }
            }

            return this.currentLicense;
        }
    }
}
