namespace Lanmeno.IxnoTo.API
{
    using System;
    using System.IO;
    using Lanmeno.Beltaro.Common.SDK.Helpers;
    using Lanmeno.Beltaro.Installation;

    /// <summary>
    /// Provides configuration data for the designer API.
    /// </summary>
    internal class Configuration
    {
        private readonly Lazy<string> packageInstallPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration" /> class.
        /// </summary>
        /// <param name="context">The application context.</param>
        public Configuration(IApplicationContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The path is resolved and the folder created on first read, not at construction. The
            // second argument makes the Lazy thread-safe, so concurrent first reads run the
            // factory once and share its result.
            this.packageInstallPath = new Lazy<string>(
                () =>
                    {
                        // The user data "Packages" folder is passed as the default for the
                        // "PackageInstallPath" setting. The result is made absolute.
                        string packageInstallPath = Path.GetFullPath(ConfigurationHelpers.GetConfigValue<string>(Path.Combine(context.Data.UserDataPath, "Packages"), "PackageInstallPath"));
                        // CreateDirectory does nothing if the folder already exists, so every
                        // later read can rely on it being present.
                        Directory.CreateDirectory(packageInstallPath);
                        return packageInstallPath;
                    },
                true);
        }

        /// <summary>
        /// Gets the package install path.
        /// </summary>
        public string PackageInstallPath
        {
            get { return this.packageInstallPath.Value; }
        }
    }
}
