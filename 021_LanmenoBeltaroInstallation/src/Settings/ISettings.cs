using Lanmeno.Beltaro.Installation.Data;
using Lanmeno.Beltaro.Installation.Info;

namespace Lanmeno.Beltaro.Installation.Settings
{
    /// <summary>
    /// Interface for Lanmeno Beltaro settings.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Checks whether the license allows custom updates.
        /// </summary>
        /// <value>
        /// <c>true</c> means that the license allows the user to change the BeltaroNuGetUri setting; otherwise <c>false</c>.
        /// </value>
        bool AllowCustomUpdates { get; }

        /// <summary>
        /// Checks whether the license allows analytics to be disabled.
        /// </summary>
        /// <value>
        /// <c>true</c> means that the license allows the user to disable analytics; otherwise <c>false</c>.
        /// </value>
        bool AllowDisableAnalytics { get; }

        /// <summary>
        /// Gets the default NuGet server URI.
        /// </summary>
        string DefaultBeltaroNuGetUri { get; }

        /// <summary>
        /// Gets the previous version's plugin feed URI, which the previous version's loader asks
        /// for plugin updates.
        /// </summary>
        string PluginUpdateRepository { get; }

        /// <summary>
        /// Gets a value indicating whether prerelease packages are allowed.
        /// </summary>
        bool AllowPrereleasePackages { get; }

        /// <summary>
        /// Gets or sets the Beltaro NuGet URI.
        /// </summary>
        /// <exception cref="System.NotSupportedException">License does not allow this operation</exception>
        /// <exception cref="System.Exception">Represents the error if value is not a valid URI</exception>
        string BeltaroNuGetUri { get; set; }

        /// <summary>
        /// Checks whether the <see cref="BeltaroNuGetUri"/> value is to an offline package source (file share or local disk).
        /// </summary>
        bool IsOfflinePackageSource { get; }

        /// <summary>
        /// Gets or sets whether usage analytics should be sent.
        /// </summary>
        /// <exception cref="System.NotSupportedException">License does not allow this operation</exception>
        bool SendAnalytics { get; set; }

       /// <summary>
        /// Saves the settings.
        /// </summary>
        void Save();
    }
}
