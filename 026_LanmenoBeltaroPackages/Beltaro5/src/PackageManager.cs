/*
 * Lists the versions of a plugin on the plugin update feed that this host can load.
 * GetPackagesAsync either answers with the debug package directly or asks the feed for the
 * package's metadata and filters it through IsCompatible. GetPackageVersionsAsync reduces that
 * result to version numbers. The repositories are built once in the constructor from the update
 * repository address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using Lanmeno.Beltaro.Packages.API.Extensions;
using Lanmeno.Beltaro.Packages.API.Logging;

namespace Lanmeno.Beltaro.Packages.API
{
    /// <summary>
    /// Queries the plugin feed for the versions of a plugin that fit the host: tagged as plugins,
    /// built on a plugin SDK of the host's major version and at most its minor version. The plugin
    /// being debugged is listed from its build folder, without the feed.
    /// </summary>
    public class PackageManager
    {
        private readonly DebugPackageSettings debugPackage;
        private readonly Action<string, TraceLevel> loggerCallback;
        /// <summary>
        /// The host's plugin SDK version. Only its major and minor parts are used, in IsCompatible.
        /// </summary>
        private readonly Version pluginVersion;
        private readonly NuGetRepositories repositories;

        public PackageManager(DebugPackageSettings debugPackage, Action<string, TraceLevel> loggerCallback, string userDataPath,
            Version applicationVersion, Version pluginVersion, FrameworkName frameworkVersion, string pluginUpdateRepository)
        {
            this.debugPackage = debugPackage;
            this.loggerCallback = loggerCallback;
            this.pluginVersion = pluginVersion;
            repositories = new NuGetRepositories(pluginUpdateRepository);
        }

        public async Task<IEnumerable<IPackageSearchMetadata>> GetPackagesAsync(string packageId, IProgress<string> progress = null,
            CancellationToken cancellationToken = default)
        {
            // The id is matched case-insensitively. A plugin being debugged is reported as its
            // single version, and the feed is not queried.
            if (debugPackage != null && debugPackage.Identity.Id.Equals(packageId, StringComparison.InvariantCultureIgnoreCase))
                return new[] { new Server.DebugPackageSearchMetadata(debugPackage, null) };

            progress?.Report($"Searching plugin {packageId}.");
            using var cacheContext = new SourceCacheContext();
            var metadataResource = await repositories.PluginRepository.GetResourceAsync<PackageMetadataResource>(cancellationToken);
            // The two false arguments leave out prerelease and unlisted versions.
            var packages = await metadataResource.GetMetadataAsync(packageId, false, false, cacheContext, new Logger(loggerCallback), cancellationToken);
            return packages.Where(IsCompatible).ToArray();
        }

        public async Task<IEnumerable<NuGetVersion>> GetPackageVersionsAsync(string packageId, IProgress<string> progress = null,
            CancellationToken cancellationToken = default)
        {
            // The debug package short-circuit applies here too, so a debugged plugin yields its
            // one version.
            return (await GetPackagesAsync(packageId, progress, cancellationToken)).Select(p => p.Identity.Version).ToArray();
        }

        private bool IsCompatible(IPackageSearchMetadata package)
        {
            if (!package.IsBeltaroPackage())
                return false;
            // Only the first dependency found on either SDK package counts, searched across all
            // target framework dependency sets.
            var pluginDependency = package.DependencySets.SelectMany(s => s.Packages)
                .FirstOrDefault(d => d.Id == "Lanmeno.Beltaro.Plugin.Common" || d.Id == "Lanmeno.Beltaro.Plugin.UI");
            var minVersion = pluginDependency?.VersionRange.MinVersion;
            // A package with no SDK dependency, or whose range has no lower bound, is rejected.
            // With host 5.3, a minimum of 5.1 passes, while 5.4 and 4.9 fail.
            return minVersion != null && minVersion.Major == pluginVersion.Major && minVersion.Minor <= pluginVersion.Minor;
        }
    }
}
