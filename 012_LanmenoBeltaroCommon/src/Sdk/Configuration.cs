using System;
using System.IO;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Installation.Helpers;

namespace Lanmeno.Beltaro.Common.Sdk
{
    /// <summary>
    /// Information relating to the current configuration.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Held only so the server data path default can be read lazily on each access of
        /// ServerDataPath.
        /// </summary>
        readonly IApplicationContext context;

        /// <summary>
        /// Initialises a new instance of <see cref="Configuration"/>.
        /// </summary>
        /// <param name="context">Application context for which configuration will be returned.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="context"/> is <see langword="null"/>.
        /// </exception>
        public Configuration(IApplicationContext context)
        {
            // Rejecting null here means ServerDataPath never has to guard against a missing
            // context later.
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Gets the path to the location for logging for the current server.
        /// </summary>
        public string ServerLogPath => Path.Combine(ServerDataPath, "Log");

        /// <summary>
        /// Gets the path to the location that files for the current server (including logs) are
        /// stored in, if deployed in the appdata location.
        /// </summary>
        public string ServerDataPath => ConfigurationHelpers.GetConfigValue<string>(context.Data.ApplicationDataPath, "ServerDataPath");

        /// <summary>
        /// Gets a value indicating whether the package manager is allowed to perform an update when one or more packages
        /// can't be updated because their location cannot be found.
        /// </summary>
        public static bool AllowMissingPackageUpdates => ConfigurationHelpers.GetConfigValue<bool>(false, "AllowMissingPackageUpdates");

        /// <summary>
        /// Gets a value indicating whether the portal is used.
        /// </summary>
        public static bool UsePortal => ConfigurationHelpers.GetConfigValue<bool>(false, "UsePortal");

        /// <summary>
        /// Gets the configured URL of the portal used by the Designer, or <see langword="null"/> if none is configured.
        /// </summary>
        public static string DesignerPortalUrl => ConfigurationHelpers.GetConfigValue<string>(null, "DesignerPortalUrl");
    }
}
