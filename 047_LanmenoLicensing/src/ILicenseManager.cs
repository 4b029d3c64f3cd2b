using Lanmeno.Beltaro.Installation.License;

namespace Lanmeno.Licensing
{
    /// <summary>
    /// Interface for loading, replacing and querying the application's license.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// Gets the installed license, or <c>null</c> when no valid license is installed.
        /// </summary>
        License CurrentLicense { get; }

        /// <summary>
        /// Checks whether the license is expired.
        /// </summary>
        /// <param name="throwOnError"><c>true</c> to throw when the license file cannot be read; <c>false</c> to log the error.</param>
        /// <returns><c>true</c> when no valid license is in force; otherwise <c>false</c>.</returns>
        bool IsExpired(bool throwOnError);

        /// <summary>
        /// Gets the value of a license property.
        /// </summary>
        /// <typeparam name="T">Expected type of the value.</typeparam>
        /// <param name="propertyName">Name of the license property.</param>
        /// <param name="defaultValue">Value to return if there is no license or the license lacks the property.</param>
        /// <returns>The property value.</returns>
        T GetPropertyValue<T>(string propertyName, T defaultValue);

        /// <summary>
        /// Checks and installs a signed license, replacing the current one.
        /// </summary>
        /// <param name="signedLicense">The signed license text.</param>
        /// <exception cref="System.Exception">The license is not valid.</exception>
        void UpdateLicense(string signedLicense);
    }
}
