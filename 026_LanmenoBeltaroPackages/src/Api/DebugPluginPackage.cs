using NuGet.Packaging.Core;
using NuGet.Versioning;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Lanmeno.Beltaro.Packages.Api
{
    /// <summary>
    /// A package that can be loaded from a designated directory, for ease of plug-in debugging.
    /// </summary>
    public class DebugPluginPackage : IPackage
    {
        #region Fields

        /// <summary>
        /// Kept so Tags can be built from its first three components; ToString(3) throws if the
        /// version has fewer than three.
        /// </summary>
        private readonly Version pluginVersion;

        #endregion

        #region Constructors

        private DebugPluginPackage(string title, PackageIdentity identity, string packageFolderPath, Version pluginVersion)
        {
            Title = title;
            Identity = identity;
            PackageFolderPath = packageFolderPath;
            this.pluginVersion = pluginVersion;

            // Get the resolve paths from the runtimes folder
            string runtimesFolder = Path.Combine(PackageFolderPath, "runtimes");
            // Only runtime folders whose name is a prefix of the current runtime identifier are
            // used, so "win" matches "win-x64" and every subfolder below it is added.
            var resolvePaths = Directory.Exists(runtimesFolder) ?
                Directory.GetDirectories(runtimesFolder)
                    .Where(p => RuntimeInformation.RuntimeIdentifier.StartsWith(Path.GetFileName(p)))
                    .SelectMany(p => Directory.GetDirectories(p, "*", SearchOption.AllDirectories))
                : Array.Empty<string>();

            // Also add the debug directory itself to the resolve paths
            LocalResolvePaths = resolvePaths.Append(PackageFolderPath).ToArray();
        }

        #endregion

        #region Command-Line Options

        public const string TitleCommandLineOption = "-debugPackageTitle";
        public const string IdCommandLineOption = "-debugPackageId";
        public const string VersionCommandLineOption = "-debugPackageVersion";
        public const string DirectoryCommandLineOption = "-debugPackageDirectory";

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null unless an ID is given, the version parses and the directory exists; no
        /// exception is thrown for bad arguments.
        /// </summary>
        public static DebugPluginPackage CreateFromArguments(string[] commandLineArguments, Version pluginVersion)
        {
            if (commandLineArguments == null || !commandLineArguments.Any())
            {
                return null;
            }

            string title = GetOption(commandLineArguments, TitleCommandLineOption);
            string id = GetOption(commandLineArguments, IdCommandLineOption);
            // The high default makes the debug package outrank any published version of the same
            // ID when the latest version is picked.
            string debugVersion = GetOption(commandLineArguments, VersionCommandLineOption, "99.99.99");
            string directory = GetOption(commandLineArguments, DirectoryCommandLineOption);

            // Create a package if we have the required arguments
            if (!string.IsNullOrEmpty(id) && NuGetVersion.TryParse(debugVersion, out NuGetVersion version) && Directory.Exists(directory))
            {
                // Default the title to ID if it wasn't specified
                title = !string.IsNullOrEmpty(title) ? title : id;
                return new DebugPluginPackage(title, new PackageIdentity(id, version), directory, pluginVersion);
            }

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Matching ignores case and the first occurrence that has a following argument wins; an
        /// option given as the last argument falls through to the default.
        /// </summary>
        private static string GetOption(string[] commandLineArguments, string optionName, string defaultValue = null)
        {
            for (int i = 0; i < commandLineArguments.Length; i++)
            {
                if (commandLineArguments[i].Equals(optionName, StringComparison.OrdinalIgnoreCase))
                {
                    // Return the next argument
                    if (i < commandLineArguments.Length - 1)
                    {
                        return commandLineArguments[i + 1];
                    }
                }
            }

            return defaultValue;
        }

        #endregion

        #region IPackage Properties and Methods

        public string Title { get; }

        public PackageIdentity Identity { get; }

        /// <summary>
        /// The "Beltaro6_Plugin" tag is required to identify a valid Beltaro 6.0+ import/export plugin package.
        /// We've added a subversion number to the tag name to indicate compatibility with subsequent minor
        /// 6.x changes that don't break compatibility with plug-ins.
        /// </summary>
        public string Tags
        {
            // For a plug-in version 6.2.0 this yields "Beltaro6_Plugin_6.2.0", which still carries
            // the "Beltaro6_" prefix the feed filters on.
            get { return "Beltaro6_Plugin_" + pluginVersion.ToString(3); }
        }

        public string PackageFolderPath { get; }

        public string[] LocalResolvePaths { get; }

        public string[] DependencyResolvePaths
        {
            get
            {
                // For plug-in debugging we don't use these
                return Array.Empty<string>();
            }
        }

        #endregion
    }
}
