/*
 * Builds plugin package descriptions from packages already restored under the package install
 * path, and from the build folder of a plugin being debugged. Each local package must first pass
 * IsBeltaroPackage. PluginAssemblyScanner then reads its library, and its dependencies are looked
 * up again in the same install path, recursively. All work runs synchronously, so the returned
 * tasks are already complete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using Lanmeno.Beltaro.Packages.API.Extensions;
using Lanmeno.Beltaro.Packages.API.Logging;

namespace Lanmeno.Beltaro.Packages.API.Aggregator
{
    /// <summary>
    /// Reads the plugin packages restored into the package install path (one folder per id and
    /// version), each with the dependency packages it names that are there too.
    /// </summary>
    internal static class PluginPackageRepositoryAggregator
    {
        /// <summary>
        /// Packages that fail the Beltaro check come back from TryCreate as null and are dropped. A
        /// dependency that cannot be resolved throws out of TryCreate, and that ends the whole
        /// listing.
        /// </summary>
        public static Task<IEnumerable<PluginPackage>> GetPluginPackagesAsync(PackageSettings settings,
            Action<string, TraceLevel> loggerCallback, CancellationToken cancellationToken, FrameworkName frameworkVersion)
        {
            var packages = LocalFolderUtility.GetPackagesV3(settings.PackageInstallPath, new Logger(loggerCallback))
                .Select(p => TryCreate(settings, p, loggerCallback, frameworkVersion))
                .Where(p => p != null)
                .ToArray();
            return Task.FromResult<IEnumerable<PluginPackage>>(packages);
        }

        public static Task<(bool, PluginPackage)> TryGetPluginPackageAsync(PackageSettings settings, PackageIdentity package,
            Action<string, TraceLevel> loggerCallback, CancellationToken cancellationToken, FrameworkName frameworkVersion)
        {
            var localPackage = LocalFolderUtility.GetPackageV3(settings.PackageInstallPath, package, new Logger(loggerCallback));
            // A package that is absent from the folder, or is not a Beltaro package, yields
            // (false, null).
            var pluginPackage = localPackage == null ? null : TryCreate(settings, localPackage, loggerCallback, frameworkVersion);
            return Task.FromResult((pluginPackage != null, pluginPackage));
        }

        private static PluginPackage TryCreate(PackageSettings settings, LocalPackageInfo localPackage,
            Action<string, TraceLevel> loggerCallback, FrameworkName frameworkVersion)
        {
            var item = new RepositoryPackageItem(localPackage, frameworkVersion);
            // The package's declared plugin version range and its obsolete flag come out of the
            // same check. A package that fails the check is skipped without any log message.
            if (!item.IsBeltaroPackage(out var pluginVersionRange, out var isObsolete))
                return null;

            // Only the package's own search paths are scanned here. The libraries of its
            // dependencies are recorded separately below.
            var pluginPackage = PluginAssemblyScanner.Create(item.Title, new PackageIdentityResolver(item.Identity, item.SearchPaths), loggerCallback);
            // ToArray enumerates the dependency walk at once, so an unresolved dependency throws
            // at this point.
            pluginPackage.Dependencies = GetDependencies(settings, localPackage, loggerCallback, frameworkVersion).ToArray();
            // Tests the host's plugin version against the range the package declares. For example,
            // host 5.2 against [5.0, 6.0) gives true.
            pluginPackage.SatisfiesPluginVersion = pluginVersionRange.Satisfies(settings.BeltaroPluginVersion);
            pluginPackage.IsObsolete = isObsolete;
            return pluginPackage;
        }

        /// <summary>
        /// The lowest local version in each dependency's range, then its own dependencies; the
        /// plugin SDK itself is the host's and is not searched for.
        /// </summary>
        private static IEnumerable<PackageIdentityResolver> GetDependencies(PackageSettings settings, LocalPackageInfo localPackage,
            Action<string, TraceLevel> loggerCallback, FrameworkName frameworkVersion)
        {
            foreach (var dependency in localPackage.GetDependencies(frameworkVersion.ToNuGetFramework())
                .Where(d => d.Id != "Lanmeno.Beltaro.Plugin.Common" && d.Id != "Lanmeno.Beltaro.Plugin.UI"))
            {
                // The lowest local version within the range wins. With range [1.2, 2.0) and
                // versions 1.1, 1.3 and 1.5 installed, 1.3 is picked. No match throws instead of
                // returning a partial list.
                var dependencyPackage = LocalFolderUtility.GetPackagesV3(settings.PackageInstallPath, dependency.Id, new Logger(loggerCallback))
                    .Where(p => dependency.VersionRange.Satisfies(p.Identity.Version))
                    .OrderBy(p => p.Identity.Version)
                    .FirstOrDefault()
                    ?? throw new Exception($"Cannot resolve dependency [{dependency.Id}] in package [{localPackage.Identity.Id}].");
                var item = new RepositoryPackageItem(dependencyPackage, frameworkVersion);
                yield return new PackageIdentityResolver(item.Identity, item.SearchPaths);
                // The recursion flattens the tree depth first, so each dependency comes before its
                // own dependencies. A package reached from two dependents is yielded once for each
                // path.
                foreach (var nested in GetDependencies(settings, dependencyPackage, loggerCallback, frameworkVersion))
                    yield return nested;
            }
        }
    }

    /// <summary>
    /// The plugin being debugged, read from its build folder.
    /// </summary>
    internal static class PluginPackagePathAggregator
    {
        public static Task<(bool, PluginPackage)> GetComponentInfoAsync(PackageSettings settings,
            Action<string, TraceLevel> loggerCallback, CancellationToken cancellationToken)
        {
            var debugPackage = settings.DebugPackage;
            // Without a configured debug package, or when its folder does not exist, no package is
            // reported.
            if (debugPackage == null || !System.IO.Directory.Exists(debugPackage.Path))
                return Task.FromResult<(bool, PluginPackage)>((false, null));

            var pluginPackage = PluginAssemblyScanner.Create(debugPackage.Title,
                new PackageIdentityResolver(debugPackage.Identity, new[] { debugPackage.Path }), loggerCallback);
            // The build folder is taken as it is, so no dependencies are looked up and the plugin
            // version check counts as passed.
            pluginPackage.Dependencies = new PackageIdentityResolver[0];
            pluginPackage.SatisfiesPluginVersion = true;
            pluginPackage.IsDebug = true;
            return Task.FromResult((true, pluginPackage));
        }
    }
}
