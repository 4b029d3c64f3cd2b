/*
 * Works out which solution dependency packages and other plugin packages must be updated before a
 * server plugin package can be installed. For each solution dependency currently in use,
 * GetDependenciesAsync picks a version from the solution dependency feed whose interfaces
 * references meet the plugin's requirements. For standard plugins, it then asks the plugin feed
 * for a standard plugin package matching those dependencies. Only packages newer than the ones
 * currently in use are returned. The two delegates are called each time a result is computed, so
 * the current state is read then rather than captured at construction.
 */
using NuGet.Packaging.Core;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.Api.Extensions;
using Lanmeno.Beltaro.Packages.Api.Server;

namespace Lanmeno.Beltaro.Packages.Api.Client;

public sealed class PluginImpliedDependencyProvider
{
    private readonly SolutionDependencyFeed solutionDependencyFeed;
    private readonly PluginFeed pluginFeed;
    private readonly Func<IEnumerable<PackageIdentity>> getCurrentSolutionDependencyPackageIdentities;
    private readonly Func<IEnumerable<PackageIdentity>> getCurrentPluginPackageIdentities;

    public PluginImpliedDependencyProvider(
        SolutionDependencyFeed solutionDependencyFeed,
        PluginFeed pluginFeed,
        Func<IEnumerable<PackageIdentity>> getCurrentSolutionDependencyPackageIdentities,
        Func<IEnumerable<PackageIdentity>> getCurrentPluginPackageIdentities)
    {
        this.solutionDependencyFeed = solutionDependencyFeed;
        this.pluginFeed = pluginFeed;
        this.getCurrentSolutionDependencyPackageIdentities = getCurrentSolutionDependencyPackageIdentities;
        this.getCurrentPluginPackageIdentities = getCurrentPluginPackageIdentities;
    }

    public async Task<PluginDependencies> GetDependenciesAsync(IPackageSearchMetadata serverPluginPackage, CancellationToken cancellationToken)
    {
        // Packages that are not plugins yield empty dependency lists when they are debug packages
        // and throw otherwise.
        if (!serverPluginPackage.IsPlugin(out var requiredPluginInterfacesVersion))
            if (serverPluginPackage is DebugPluginPackageSearchMetadata)
                return new PluginDependencies(
                    Enumerable.Empty<PackageIdentity>(),
                    Enumerable.Empty<PackageIdentity>());
            else
                throw new Exception(serverPluginPackage.Identity + " is not a plugin package.");

        var isStandardPlugin = serverPluginPackage.IsStandardPlugin(out var requiredStandardInterfacesVersion);
        var isAsyncPlugin = serverPluginPackage.IsAsyncPlugin(out var requiredAsyncInterfacesVersion);

        // Materialized into an array because the same sequence feeds the plugin dependency lookup
        // and is filtered again when building the result.
        var requiredSolutionDependencies = await GetRequiredSolutionDependenciesAsync().ToArrayAsync(cancellationToken)
                                                                                        .ConfigureAwait(false);

        var requiredPluginDependencies = await GetRequiredPluginDependenciesAsync(requiredSolutionDependencies).ToArrayAsync(cancellationToken)
                                                                                                                  .ConfigureAwait(false);

        return new PluginDependencies(
            SolutionDependencies: FilterPackages(requiredSolutionDependencies, getCurrentSolutionDependencyPackageIdentities()),
            OtherPluginDependencies: FilterPackages(requiredPluginDependencies, getCurrentPluginPackageIdentities()));

        // Yields at most one identity per current solution dependency id. Each applicable
        // interfaces requirement proposes a version, and the highest proposal wins; ids with no
        // usable package yield nothing.
        async IAsyncEnumerable<PackageIdentity> GetRequiredSolutionDependenciesAsync()
        {
            foreach (var package in from solutionDependency in getCurrentSolutionDependencyPackageIdentities()
                                    select solutionDependency.Id)
            {
                var dependency = await GetRequiredBaseDependencyAsync(solutionDependencyFeed, package, requiredPluginInterfacesVersion, p => p.HasPluginInterfacesReference(out var pluginInterfacesVersion) ? pluginInterfacesVersion : null, cancellationToken)
                        .ConfigureAwait(false);

                if (isStandardPlugin)
                {
                    var standardDependency = await GetRequiredBaseDependencyAsync(solutionDependencyFeed, package, requiredStandardInterfacesVersion,
                            p => p.HasStandardInterfacesReference(out var standardInterfacesVersion) ? standardInterfacesVersion : null, cancellationToken)
                        .ConfigureAwait(false);

                    dependency = GetHighestPriorityPackage(dependency, standardDependency);
                }

                if (isAsyncPlugin)
                {
                    var asyncDependency =
                        await GetRequiredBaseDependencyAsync(solutionDependencyFeed, package, requiredAsyncInterfacesVersion,
                                p => p.HasAsyncInterfacesReference(out var asyncInterfacesVersion) ? asyncInterfacesVersion : null, cancellationToken)
                            .ConfigureAwait(false);

                    dependency = GetHighestPriorityPackage(dependency, asyncDependency);
                }

                if (dependency is not null)
                    yield return dependency;
            }
        }

        // Only standard plugins produce plugin dependencies. The standard plugin package is chosen
        // from the highest standard interfaces version referenced by any required solution
        // dependency.
        async IAsyncEnumerable<PackageIdentity> GetRequiredPluginDependenciesAsync(IEnumerable<PackageIdentity> requiredSolutionDependencies)
        {
            if (isStandardPlugin)
            {
                // Each required solution dependency is fetched concurrently. A package without a
                // standard interfaces reference contributes NoVersion.
                var versions = await Task.WhenAll(requiredSolutionDependencies.Select(async package =>
                {
                    var solutionDependency = await solutionDependencyFeed.GetPackageAsync(package, cancellationToken)
                                                                         .ConfigureAwait(false);
                    return solutionDependency.HasStandardInterfacesReference(out var standardInterfacesReference) ? standardInterfacesReference : NoVersion;
                }))
                                         .ConfigureAwait(false);
                var standardInterfacesVersion = versions.Max();
                // When no required dependency references standard interfaces, no standard plugin
                // package is required.
                if (standardInterfacesVersion == NoVersion)
                    yield break;

                var standardPackage = await GetRequiredBaseDependencyAsync(pluginFeed, "Lanmeno.Beltaro.Plugins.Standard", standardInterfacesVersion, p => p.IsStandardPlugin(out var standardPluginInterfacesVersion) ? standardPluginInterfacesVersion : null, cancellationToken)
                        .ConfigureAwait(false);
                if (standardPackage != null)
                    yield return standardPackage;
            }
        }
    }

    /// <summary>
    /// Returns the identity with the higher version, treating null as absent; on equal versions
    /// package1 is kept. Example: 1.2.0 and 1.3.0 give 1.3.0, and null and 1.0.0 give 1.0.0.
    /// </summary>
    internal static PackageIdentity GetHighestPriorityPackage(PackageIdentity package1, PackageIdentity package2)
    {
        return package2 != null && (package1 == null || package1.Version < package2.Version)
            ? package2
            : package1;
    }

    /// <summary>
    /// Sentinel for "no interfaces version", compared against versions in place of null.
    /// </summary>
    private static readonly NuGetVersion NoVersion = new(0, 0, 0);

    /// <summary>
    /// Keeps a required package only when its version is strictly higher than the current package
    /// with the same id, matched case-insensitively. First throws if currentPackages has no package
    /// with that id. currentPackages is enumerated once per required package.
    /// </summary>
    internal static IEnumerable<PackageIdentity> FilterPackages(IEnumerable<PackageIdentity> requiredPackages, IEnumerable<PackageIdentity> currentPackages) =>
        requiredPackages.Where(
            requiredPackage =>
            {
                var current = currentPackages.First(p => p.Id.Equals(requiredPackage.Id, StringComparison.InvariantCultureIgnoreCase));
                return requiredPackage.Version > current.Version;
            });

    /// <summary>
    /// Selects, from all versions of packageId in the feed, the lowest package version whose
    /// interfaces version meets the requirement. If no version meets it, falls back to the lowest
    /// package version carrying the highest interfaces version offered. Returns null when no
    /// candidates remain.
    /// </summary>
    private async Task<PackageIdentity> GetRequiredBaseDependencyAsync(BeltaroFeed packageFeed, string packageId, NuGetVersion requiredPluginInterfacesVersion, Func<IPackageSearchMetadata, NuGetVersion> getPluginInterfacesVersion, CancellationToken cancellationToken)
    {
        var packages = await packageFeed.GetPackagesAsync(packageId, cancellationToken)
                                        .ConfigureAwait(false);
        // Entries are ordered by ascending package version, so the first match below is the oldest
        // package that qualifies.
        var dependencyPackageInfos = packages.Select(
                                             p => new DependencyPackageInfo(
                                                 p.Identity,
                                                 getPluginInterfacesVersion(p) ?? NoVersion))
                                             .Where(p => p.PackageIdentity.Version != NoVersion)
                                             .OrderBy(p => p.PackageIdentity.Version);
        if (!dependencyPackageInfos.Any())
            return null;

        // Example: packages 1.0 (interfaces 2.0), 1.1 (3.0) and 1.2 (3.0) with 3.0 required give
        // 1.1.
        var sufficientPackages = dependencyPackageInfos.Where(p => p.PluginInterfacesVersion >= requiredPluginInterfacesVersion);
        var selectedPackage = sufficientPackages.FirstOrDefault();

        if (selectedPackage != null)
            return selectedPackage.PackageIdentity;

        // Example: the same packages with 4.0 required match nothing, so the highest interfaces
        // version, 3.0, is used, and 1.1 is returned as the first package carrying it.
        var latestPluginInterfacesVersion = dependencyPackageInfos.Select(p => p.PluginInterfacesVersion).Max();

        var latestPackageForPluginInterfacesVersion = dependencyPackageInfos.First(p => p.PluginInterfacesVersion == latestPluginInterfacesVersion);
        return latestPackageForPluginInterfacesVersion.PackageIdentity;
    }

    /// <summary>
    /// SolutionDependencies and OtherPluginDependencies hold only packages that must be upgraded
    /// beyond what is currently in use.
    /// </summary>
    public record PluginDependencies(
        IEnumerable<PackageIdentity> SolutionDependencies,
        IEnumerable<PackageIdentity> OtherPluginDependencies);

    /// <summary>
    /// Pairs a package identity with the interfaces version it references, or NoVersion when it
    /// references none.
    /// </summary>
    private record DependencyPackageInfo(
        PackageIdentity PackageIdentity,
        NuGetVersion PluginInterfacesVersion);
}
