using NuGet;
using System;
using Lanmeno.Beltaro.Common.SDK;

namespace Lanmeno.Beltaro.Server.API.Manager {
    /// <summary>
    /// Summary of information for a single available plugin as it relates to
    /// the current installation.
    /// </summary>
    [Serializable]
    public class PluginSummary {
        /// <summary>
        /// Creates the summary of a plugin.
        /// </summary>
        public PluginSummary(IPackage serverPackage, IPackage localPackage) {
            Id = serverPackage.Id;
            Title = !String.IsNullOrEmpty(serverPackage.Title) ? serverPackage.Title : serverPackage.Id;
            ServerVersion = serverPackage.Version;
            // Takes the text after the last dot of the ID, or the whole ID when it has none.
            string solutionFolder = Id.Substring(Id.LastIndexOf('.') + 1);
			PluginSupportUrl = $"{WebResources.BaseHelpURL}{WebResources.PluginsDirectoryName}/{solutionFolder}";

			// The only difference between InstalledReleaseNotesUrl and UpdateReleaseNotesUrl is
			// that we use ServerVersion instead of LocalVersion in the latter, allowing the user
			// to check the release notes even when the plugin is not already installed.
			UpdateReleaseNotesUrl = String.Format(WebResources.ReleaseNotesURLFormat, $"{WebResources.PluginsDirectoryName}/{solutionFolder}", ServerVersion.ToString().Replace('.', '_'));

			if (localPackage != null) {
                if (serverPackage.Id != localPackage.Id) {
                    throw new Exception("Package ID values must match.");
                }

                Installed = true;
                LocalVersion = localPackage.Version.ToString();
                // Uses the semantic version comparison, not string order.
                UpdateAvailable = serverPackage.Version > localPackage.Version;

                InstalledReleaseNotesUrl = String.Format(WebResources.ReleaseNotesURLFormat, $"{WebResources.PluginsDirectoryName}/{solutionFolder}", LocalVersion.Replace('.', '_'));
            }
        }

        /// <summary>
        /// The ID of the available plugin package
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The title or name of the available plugin package
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// The local version of the available plugin package, if Installed is "True"
        /// </summary>
        public string LocalVersion { get; private set; }

        /// <summary>
        /// The server version of the available plugin package
        /// </summary>
        public SemanticVersion ServerVersion { get; private set; }

        /// <summary>
        /// The URL to the documentation for this plugin.
        /// </summary>
        public string PluginSupportUrl { get; private set; }

        /// <summary>
        /// The URL to the local release notes for this plugin.
        /// </summary>
        public string InstalledReleaseNotesUrl { get; private set; }

        /// <summary>
        /// The URL to the release notes for an update to this plugin.
        /// </summary>
        public string UpdateReleaseNotesUrl { get; private set; }

        private bool installed;
        /// <summary>
        /// Boolean value that indicates if the available plugin is installed locally
        /// </summary>
        public bool Installed {
            get {
                return installed;
            }
            set {
                if (installed == value)
                    return;

                installed = value;
                // Clearing Installed also clears UpdateAvailable, since nothing installed cannot
                // be updated.
                if (installed == false)
                    this.UpdateAvailable = false;
            }
        }

        private bool updateAvailable;

        /// <summary>
        /// Boolean value that indicates if an update is available for the available plugin
        /// </summary>
        public bool UpdateAvailable {
            get {
                return updateAvailable;
            }
            set {
                if (updateAvailable == value)
                    return;

                updateAvailable = value;
            }
        }

        /// <summary>
        /// Update the summary with the new local package information; this is usually
        /// used after new information is loaded locally.
        /// </summary>
        /// <param name="localPackage">The local copy of the plugin information.</param>
        public void UpdateLocalPackageInformation(IPackage localPackage) {
            if (localPackage != null) {
                this.Installed = true;
                this.LocalVersion = localPackage.Version.ToString();
                this.UpdateAvailable = ServerVersion > localPackage.Version;
            } else {
                this.Installed = false;
                this.LocalVersion = null;
                this.UpdateAvailable = false;
            }
        }
    }
}
