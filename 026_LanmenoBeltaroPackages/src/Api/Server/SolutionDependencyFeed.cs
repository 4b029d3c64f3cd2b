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
    /// Represents a feed containing Beltaro solution dependencies.
    /// </summary>
    public class SolutionDependencyFeed : BeltaroFeed
    {
        private readonly NuGetVersion beltaroPluginInterfacesVersion;
        private readonly NuGetVersion beltaroStandardPluginInterfacesVersion;
        private readonly NuGetVersion beltaroAsyncPluginInterfacesVersion;
        private readonly NuGetVersion beltaroCompilationInterfacesVersion;

        /// <summary>
        /// Creates a new instance of the <see cref="SolutionDependencyFeed"/> class.
        /// </summary>
        /// <param name="beltaroNuGetUri">Beltaro NuGet package source URI.</param>
        /// <param name="isOfflinePackageSource">Determines whether the package source is from an offline copy.</param>
        /// <param name="allowPrereleasePackages">Determines whether to allow prerelease packages from the package source.</param>
        /// <param name="pluginVersion">Beltaro plugin interfaces version.</param>
        /// <param name="standardPluginVersion">Beltaro standard plugin interfaces version.</param>
        /// <param name="asyncPluginVersion">Beltaro async plugin interfaces version.</param>
        /// <param name="compilationVersion">Beltaro compilation interfaces version.</param>
        /// <param name="loggerCallback">Callback to pass information about solution dependency loading from a NuGet source.</param>
        public SolutionDependencyFeed(string beltaroNuGetUri, bool isOfflinePackageSource, bool allowPrereleasePackages, Version pluginVersion, Version standardPluginVersion, Version asyncPluginVersion, Version compilationVersion,
            Action<string, TraceLevel> loggerCallback = null)
            : base(beltaroNuGetUri, isOfflinePackageSource, allowPrereleasePackages, loggerCallback)
        {
            // The four host versions are fixed per instance, so a feed built for one host setup
            // never re-filters for another.
            beltaroPluginInterfacesVersion = new NuGetVersion(pluginVersion);
            beltaroStandardPluginInterfacesVersion = new NuGetVersion(standardPluginVersion);
            beltaroAsyncPluginInterfacesVersion = new NuGetVersion(asyncPluginVersion);
            beltaroCompilationInterfacesVersion = new NuGetVersion(compilationVersion);
        }

        /// <summary>
        /// Gets the latest set of Beltaro solution dependencies.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>Collection of latest Beltaro solution dependencies.</returns>
        public async Task<IEnumerable<IPackageSearchMetadata>> GetLatestPackagesAsync(CancellationToken cancellationToken)
        {
            var beltaroPackages = await GetLatestAllowedPackagesAsync(cancellationToken);
            // Results come only from the allowed set and are sorted by package id. No search term
            // or obsolete filter applies here.
            return beltaroPackages.OrderBy(p => p.Identity.Id);
        }

        /// <summary>
        /// Gets the set of allowed packages from the file/URI source.
        /// </summary>
        /// <param name="beltaroPackages">All packages from the source.</param>
        /// <returns>Beltaro solution dependencies compatible with the loader.</returns>
        protected override IEnumerable<IPackageSearchMetadata> GetAllowedPackages(IEnumerable<IPackageSearchMetadata> beltaroPackages)
        {
            // A package must carry the solution dependency tag. Each interface reference is
            // checked only if its tag exists, so a dependency with no reference tags is always
            // allowed. Every reference present must be compatible with the matching host version.
            return beltaroPackages
                .Where(p => p.IsSolutionDependency()
                    && (!p.HasPluginInterfacesReference(out var pluginInterfacesVersion)
                        || beltaroPluginInterfacesVersion.IsCompatibleWith(pluginInterfacesVersion))
                    && (!p.HasStandardInterfacesReference(out var standardInterfacesVersion)
                        || beltaroStandardPluginInterfacesVersion.IsCompatibleWith(standardInterfacesVersion))
                    && (!p.HasAsyncInterfacesReference(out var asyncInterfacesVersion)
                        || beltaroAsyncPluginInterfacesVersion.IsCompatibleWith(asyncInterfacesVersion))
                    && (!p.HasCompilationInterfacesReference(out var compilationInterfacesVersion)
                        || beltaroCompilationInterfacesVersion.IsCompatibleWith(compilationInterfacesVersion)));
        }
    }
}
