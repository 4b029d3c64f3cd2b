using System;
using System.Configuration;
using System.IO;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Common.SDK
{
    /// <summary>
    /// Exposes common configuration settings.
    /// </summary>
    public class Configuration
    {
        private readonly IApplicationContext context;

        /// <summary>
        /// Creates a new instance of the common configuration.
        /// </summary>
        /// <param name="context">The executable's context information.</param>
        public Configuration(IApplicationContext context)
        {
            // A null context is rejected here so the path properties never see it.
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// The log folder is always a "Log" subfolder of the server data path.
        /// </summary>
        public string ServerLogPath => Path.Combine(ServerDataPath, "Log");

        /// <summary>
        /// Reads the "ServerDataPath" setting, with the application data path from the context as
        /// the fallback argument. ServerLogPath builds on this value, so changing it moves the log
        /// folder too.
        /// </summary>
        public string ServerDataPath => ConfigurationHelpers.GetConfigValue<string>(this.context.Data.ApplicationDataPath, "ServerDataPath");
        /// <summary>
        /// Determines if to allow Missing Package upgrades. For more details on the behaviour of missing packages refer to code comments at: <see cref="Lanmeno.Beltaro.Common.SDK.Packages.MissingPackageProvider"/>
        /// </summary>
        public static bool AllowMissingPackageUpdates => ConfigurationHelpers.GetConfigValue<bool>(false, "AllowMissingPackageUpdates");
    }
}
