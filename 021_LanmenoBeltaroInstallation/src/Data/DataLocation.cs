using System;
using System.IO;

namespace Lanmeno.Beltaro.Installation.Data
{
    /// <summary>
    /// Encapsulates information about where Beltaro data is stored.
    /// </summary>
    public class DataLocation : IDataLocation
    {
        private readonly Lazy<string> userDataPath;
        private readonly Lazy<string> applicationDataPath;
        private readonly Lazy<string> sharedApplicationDataPath;

        /// <summary>
        /// Creates an instance of the <see cref="DataLocation"/> class.
        /// </summary>
        /// <param name="applicationType">Type of Beltaro application.</param>
        public DataLocation(string applicationType)
        {
            if (string.IsNullOrEmpty(applicationType))
                throw new ArgumentNullException(nameof(applicationType));

            string baseUserDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            string baseCommonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create);
            // For example, applicationType "Server" gives "Lanmeno/Beltaro Server 6/" with the
            // platform separator.
            string applicationPathSuffix = $@"Lanmeno{Path.DirectorySeparatorChar}Beltaro {applicationType} 6{Path.DirectorySeparatorChar}";
            string sharedApplicationPathSuffix = $@"Lanmeno{Path.DirectorySeparatorChar}Beltaro 6{Path.DirectorySeparatorChar}";
            // The product folders are created only when a path is first read; constructing this
            // class creates only a missing base folder (such as ~/.config on Linux), without which
            // the base path would be empty.
            userDataPath = new Lazy<string>(() =>
            {
                string path = Path.Combine(baseUserDataPath, applicationPathSuffix);
                _ = Directory.CreateDirectory(path);
                return path;
            });
            applicationDataPath = new Lazy<string>(() =>
            {
                // Per-application-type folder under the machine-wide data root, shared by all
                // users.
                string path = Path.Combine(baseCommonApplicationDataPath, applicationPathSuffix);
                _ = Directory.CreateDirectory(path);
                return path;
            });
            sharedApplicationDataPath = new Lazy<string>(() =>
            {
                // Machine folder without the application type, so all application types share it.
                string path = Path.Combine(baseCommonApplicationDataPath, sharedApplicationPathSuffix);
                _ = Directory.CreateDirectory(path);
                return path;
            });
        }

        /// <summary>
        /// Gets the path to the current user's Beltaro data.
        /// </summary>
        /// <value>Current user's Beltaro data path.</value>
        public string UserDataPath => this.userDataPath.Value;

        /// <summary>
        /// Gets the path to the machine's Beltaro data.
        /// </summary>
        /// <value>Machine's Beltaro data path.</value>
        public string ApplicationDataPath => this.applicationDataPath.Value;

        /// <summary>
        /// Gets the path to shared machine's Beltaro data (across all Beltaro application types).
        /// </summary>
        /// <value>Machine's Beltaro data path (shared across all Beltaro application types).</value>
        public string SharedApplicationDataPath => this.sharedApplicationDataPath.Value;
    }
}
