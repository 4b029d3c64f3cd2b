/*
 * Builds a description of the package to debug from command-line options and makes it
 * serializable. CreateFromArguments reads four options through GetOption. It returns an instance
 * only when the ID is present, the version parses and the directory exists, and null otherwise.
 * GetObjectData and the private constructor must use the same four keys, because the constructor
 * rebuilds the PackageIdentity from the stored ID and version strings.
 */
using Newtonsoft.Json.Linq;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Packages.API
{
    [Serializable()]
    public class DebugPackageSettings : ISerializable
    {
        public const string DebugPackageTitleCommandLineOption = "-debugPackageTitle";
        public const string DebugPackageIdCommandLineOption = "-debugPackageId";
        public const string DebugPackageVersionCommandLineOption = "-debugPackageVersion";
        public const string DebugPackageDirectoryCommandLineOption = "-debugPackageDirectory";

        private DebugPackageSettings()
        { }

        private DebugPackageSettings(SerializationInfo info, StreamingContext context)
        {
            Title = info.GetString("Title");
            var packageId = info.GetString("Id");
            var packageVersion = info.GetString("Version");
            Identity = new PackageIdentity(packageId, NuGetVersion.Parse(packageVersion));
            Path = info.GetString("Path");
        }

        public string Title { get; private set; }
        public PackageIdentity Identity { get; private set; }
        public string Path { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Title", Title);
            info.AddValue("Id", Identity.Id);
            info.AddValue("Version", Identity.Version.Version.ToString());
            info.AddValue("Path", Path);
        }

        public static DebugPackageSettings CreateFromArguments(string[] commandLineArguments)
        {
            if (commandLineArguments == null || !commandLineArguments.Any())
                return null;

            var title = GetOption(commandLineArguments, DebugPackageTitleCommandLineOption);
            var id = GetOption(commandLineArguments, DebugPackageIdCommandLineOption);
            var versionString = GetOption(commandLineArguments, DebugPackageVersionCommandLineOption, "99.0.0.0");
            var path = GetOption(commandLineArguments, DebugPackageDirectoryCommandLineOption);
            // Directory.Exists returns false for a null path, so a missing directory option also
            // yields null.
            if (!string.IsNullOrEmpty(id) && NuGetVersion.TryParse(versionString, out NuGetVersion version) && Directory.Exists(path))
            {
                title = !string.IsNullOrEmpty(title) ? title : id;
                return new DebugPackageSettings { Title = title, Identity = new PackageIdentity(id, version), Path = path };
            }

            return null;
        }

        private static string GetOption(string[] commandLineArguments, string optionName, string defaultValue = null)
        {
            for (var i = 0; i < commandLineArguments.Length; i++)
            {
                // Matches the option name case-insensitively and returns the argument after it, so
                // {"-DebugPackageId", "Foo"} gives "Foo". The first match wins, and an option
                // given as the last argument is skipped, so the default is returned.
                if (commandLineArguments[i].Equals(optionName, StringComparison.InvariantCultureIgnoreCase) && i < (commandLineArguments.Length - 1))
                    return commandLineArguments[i + 1];
            }
            return defaultValue;
        }
    }
}
