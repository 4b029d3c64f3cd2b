using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.Api.Extensions;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;

namespace Lanmeno.Beltaro.Packages.Api.Server
{
    /// <summary>
    /// Represents a feed containing Beltaro plugins.
    /// </summary>
    public class PluginFeed : BeltaroFeed
    {
        private readonly DebugPluginPackage debugPluginPackage;
        private readonly NuGetVersion beltaroPluginInterfacesVersion;
        private readonly NuGetVersion beltaroStandardPluginInterfacesVersion;
        private readonly NuGetVersion beltaroAsyncPluginInterfacesVersion;

        /// <summary>
        /// Creates a new instance of the <see cref="PluginFeed"/> class.
        /// </summary>
        /// <param name="beltaroNuGetUri">Beltaro NuGet package source URI.</param>
        /// <param name="isOfflinePackageSource">Determines whether the package source is from an offline copy.</param>
        /// <param name="allowPrereleasePackages">Determines whether to allow prerelease packages from the package source.</param>
        /// <param name="pluginVersion">Beltaro plugin interfaces version.</param>
        /// <param name="standardPluginVersion">Beltaro standard plugin interfaces version.</param>
        /// <param name="asyncPluginVersion">Beltaro async plugin interfaces version.</param>
        /// <param name="debugPluginPackage">Determines whether to use a debug plugin package from local packages folder.</param>
        /// <param name="loggerCallback">Callback to pass information about plugin loading from a NuGet feed.</param>
        public PluginFeed(string beltaroNuGetUri, bool isOfflinePackageSource, bool allowPrereleasePackages, Version pluginVersion, Version standardPluginVersion, Version asyncPluginVersion,
                          DebugPluginPackage debugPluginPackage = null, Action<string, TraceLevel> loggerCallback = null)
            : base(beltaroNuGetUri, isOfflinePackageSource, allowPrereleasePackages, loggerCallback)
        {
            this.debugPluginPackage = debugPluginPackage;
            // The host's interface versions become NuGet versions once here, so every
            // compatibility check below compares NuGetVersion values.
            beltaroPluginInterfacesVersion = new NuGetVersion(pluginVersion);
            beltaroStandardPluginInterfacesVersion = new NuGetVersion(standardPluginVersion);
            beltaroAsyncPluginInterfacesVersion = new NuGetVersion(asyncPluginVersion);
        }

        /// <summary>
        /// Gets the latest set of Beltaro plugins matching the provided search term.
        /// </summary>
        /// <param name="searchTerm">Search term for plugins.</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>Collection of latest Beltaro plugins matching the search term.</returns>
        public async Task<IEnumerable<IPackageSearchMetadata>> GetLatestPackagesAsync(string searchTerm, CancellationToken cancellationToken)
        {
            // Obsolete packages stay in the allowed set and are only hidden from search results.
            // They are ordered by id, not by version.
            var beltaroPackages = await GetLatestAllowedPackagesAsync(cancellationToken);
            return beltaroPackages
                .Where(p => !p.IsObsolete() && p.SatisfiesSearch(searchTerm))
                .OrderBy(p => p.Identity.Id);
        }

        /// <summary>
        /// Gets the set of allowed packages from the file/URI source.
        /// </summary>
        /// <param name="beltaroPackages">All packages from the source.</param>
        /// <returns>Beltaro plugins compatible with the loader.</returns>
        protected override IEnumerable<IPackageSearchMetadata> GetAllowedPackages(IEnumerable<IPackageSearchMetadata> beltaroPackages)
        {
            // A package counts as a plugin only if it has a plugin version tag compatible with the
            // host. Standard and async tags are optional and are checked only when present, so a
            // plugin with neither tag passes on its plugin version alone.
            beltaroPackages = beltaroPackages
                .Where(p => p.IsPlugin(out var pluginInterfacesVersion)
                    && beltaroPluginInterfacesVersion.IsCompatibleWith(pluginInterfacesVersion)
                    && (!p.IsStandardPlugin(out var standardInterfacesVersion)
                        || beltaroStandardPluginInterfacesVersion.IsCompatibleWith(standardInterfacesVersion))
                    && (!p.IsAsyncPlugin(out var asyncInterfacesVersion)
                        || beltaroAsyncPluginInterfacesVersion.IsCompatibleWith(asyncInterfacesVersion)));
            // The debug package is injected after filtering, so it appears even if its tags would
            // fail the compatibility checks.
            if (debugPluginPackage != null)
            {
                return ModifyWithDebugPluginPackage(beltaroPackages, debugPluginPackage);
            }
            return beltaroPackages;
        }

        /// <summary>
        /// Modifies the provided collection of Beltaro plugins, replacing any encountered instance of the
        /// provided debug plugin package with the package's metadata.
        /// </summary>
        /// <param name="currentPackages">Collection of Beltaro plugins to modify.</param>
        /// <param name="debugPluginPackage">Debug plugin package to inject.</param>
        private static IEnumerable<IPackageSearchMetadata> ModifyWithDebugPluginPackage(IEnumerable<IPackageSearchMetadata> currentPackages, DebugPluginPackage debugPluginPackage)
        {
            // Copying into a list lets the matched package be removed without touching the
            // caller's sequence, and the filter query runs only once.
            var list = new List<IPackageSearchMetadata>(currentPackages);

            // Firstly, try to find the exact plugin package
            var package = list.FirstOrDefault(p => p.Identity.Equals(debugPluginPackage.Identity));
            if (package != null)
            {
                // The matched feed package is removed so that only the debug entry stays in the list.
                list.Remove(package);
            }
            // If we couldn't find the exact plugin package, try to find a compatible one
            if (package == null)
            {
                package = list
                    .Where(p => p.Identity.Id.Equals(debugPluginPackage.Identity.Id, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(p => p.Identity.Version)
                    .FirstOrDefault();
                if (package != null)
                {
                    list.Remove(package);
                }
            }

            // The debug entry is added even when nothing matched, in which case package is null.
            list.Add(new DebugPluginPackageSearchMetadata(debugPluginPackage, package));

            return list;
        }
    }
}
