using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using Lanmeno.Beltaro.Installation.Data;
using Lanmeno.Beltaro.Installation.Helpers;

namespace Lanmeno.Beltaro.Installation.Info
{
    /// <summary>
    /// Represents the Beltaro application's information.
    /// </summary>
    public class ApplicationInfo : IApplicationInfo
    {
        /// <summary>
        /// Assembly versions are read once per process and act as defaults when configuration has
        /// no override.
        /// </summary>
        private static readonly string applicationVersion = typeof(ApplicationInfo).Assembly.GetName().Version.ToString();
        private static readonly string pluginVersion = typeof(Interfaces.Plugin.FunctionProvider.IFunctionProvider).Assembly.GetName().Version.ToString();
        private static readonly string standardPluginVersion = typeof(Interfaces.StandardComponent.IProcessReference).Assembly.GetName().Version.ToString();
        private static readonly string asyncPluginVersion = typeof(Interfaces.Async.IProcessReference).Assembly.GetName().Version.ToString();
        private static readonly string compilationVersion = typeof(Interfaces.Compilation.Compiler.ICompiler).Assembly.GetName().Version.ToString();
        /// <summary>
        /// Uses the entry assembly's TargetFrameworkAttribute; when there is no entry assembly or
        /// no attribute, falls back to the constant below.
        /// </summary>
        private static readonly FrameworkName frameworkVersion = new(Assembly.GetEntryAssembly()?.GetCustomAttributes(true).OfType<TargetFrameworkAttribute>().Select(tf => tf.FrameworkName).FirstOrDefault() ?? fallbackFrameworkName);
        /// <summary>
        /// Declared after its use, but a const is compiled in, so the static initialiser above
        /// always sees its value.
        /// </summary>
        private const string fallbackFrameworkName = ".NETCoreApp,Version=v8.0";

        /// <summary>
        /// Creates an instance of the <see cref="ApplicationInfo"/> class.
        /// </summary>
        /// <param name="applicationType">Type of Beltaro application.</param>
        /// <param name="data">Contains information about paths to the Beltaro application data.</param>
        public ApplicationInfo(string applicationType, IDataLocation data)
        {
            if (string.IsNullOrEmpty(applicationType))
                throw new ArgumentNullException(nameof(applicationType));

            if (data == null) throw new ArgumentNullException(nameof(data));

            // Creating InstallationDetails reads or creates the ID file on disk during
            // construction.
            this.InstallationId = new InstallationDetails(data).InstallationId;
            // For example, applicationType "Designer" gives "IxnoTo6".
            this.InstallationPackageId = "Beltaro" + applicationType + "6";
            this.IsVNext = false;
        }

        /// <summary>
        /// Gets the version of the Beltaro application.
        /// </summary>
        public Version ApplicationVersion => new(ConfigurationHelpers.GetConfigValue(applicationVersion)!);
        /// <summary>
        /// Gets any suffix to append to the version number (such as vNext).
        /// </summary>
        public string ApplicationVersionSuffix => string.Empty;
        /// <summary>
        /// Gets the version of the Lanmeno.Beltaro.Interfaces.Plugin assembly.
        /// </summary>
        public Version PluginVersion => new(ConfigurationHelpers.GetConfigValue(pluginVersion)!);
        /// <summary>
        /// Gets the version of the Lanmeno.Beltaro.Interfaces.StandardComponent assembly.
        /// </summary>
        public Version StandardPluginVersion => new(ConfigurationHelpers.GetConfigValue(standardPluginVersion)!);
        /// <summary>
        /// Gets the version of the Lanmeno.Beltaro.Interfaces.Async assembly.
        /// </summary>
        public Version AsyncPluginVersion => new(ConfigurationHelpers.GetConfigValue(asyncPluginVersion)!);
        /// <summary>
        /// Gets the version of the Lanmeno.Beltaro.Interfaces.Compilation assembly.
        /// </summary>
        public Version CompilationVersion => new(ConfigurationHelpers.GetConfigValue(compilationVersion)!);
        /// <summary>
        /// Gets the .NET framework version that the Beltaro application binaries are compiled against.
        /// </summary>
        public FrameworkName FrameworkVersion => frameworkVersion;
        /// <summary>
        /// Gets an identifier that is unique to this Beltaro installation.
        /// </summary>
        public string InstallationId { get; }
        /// <summary>
        /// Gets the Id of the package to use for installation.
        /// </summary>
        public string InstallationPackageId { get; }
        /// <summary>
        /// Gets a value indicating whether or not the Beltaro application is vNext - will support latest Beltaro version, including preview releases.
        /// </summary>
        public bool IsVNext { get; }
    }
}
