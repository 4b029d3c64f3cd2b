/*
 * Keeps the set of known plugin packages and the optional debug package. InitializeAsync fills the
 * set from the repository aggregator, then asks the path aggregator for a debug package. If one
 * exists, it replaces any package with the same identity and keeps that package's title.
 * AddPackagesAsync refreshes entries after a restore by first removing the given identities, then
 * reloading each one. The debug package is never removed or reloaded. The set holds PluginPackage
 * objects, which define no equality of their own, so entries are found by identity and then
 * removed by reference.
 */
using NuGet.Packaging.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.API.Aggregator;

namespace Lanmeno.Beltaro.Packages.API
{
    internal class PluginPackageManager
    {
        /// <summary>
        /// Assigned only in InitializeAsync, so Packages is null until initialization has finished.
        /// </summary>
        private HashSet<PluginPackage> allPluginPackages;
        private readonly PackageSettings settings;
        private readonly Action<string, TraceLevel> loggerCallback;
        private readonly FrameworkName frameworkVersion;

        private PluginPackageManager(PackageSettings settings, Action<string, TraceLevel> loggerCallback, FrameworkName frameworkVersion)
        {
            this.settings = settings;
            this.loggerCallback = loggerCallback;
            this.frameworkVersion = frameworkVersion;
        }

        public IReadOnlyCollection<PluginPackage> Packages => this.allPluginPackages;
        public PluginPackage DebugPluginPackage { get; private set; }

        public static async Task<PluginPackageManager> InitializeAsync(PackageSettings settings, Action<string, TraceLevel> loggerCallback, CancellationToken cancellationToken, FrameworkName frameworkVersion)
        {
            var manager = new PluginPackageManager(settings, loggerCallback, frameworkVersion);
            var allPluginPackageRepository = await PluginPackageRepositoryAggregator.GetPluginPackagesAsync(manager.settings, manager.loggerCallback, cancellationToken, frameworkVersion);
            manager.allPluginPackages = new HashSet<PluginPackage>(allPluginPackageRepository);
            var (debugPackageExists, debugPluginPackage) = await PluginPackagePathAggregator.GetComponentInfoAsync(manager.settings, manager.loggerCallback, cancellationToken);
            if (debugPackageExists)
            {
                debugPluginPackage.Title = manager.settings.DebugPackage.Title;
                // A repository package with the debug identity gives its title to the debug
                // package and is dropped, so the set holds only one entry for that identity.
                var alreadyExistingDebugPluginPackage = manager.allPluginPackages.FirstOrDefault(p => p.Plugin.Identity.Equals(manager.settings.DebugPackage.Identity));
                if (alreadyExistingDebugPluginPackage != null)
                {
                    debugPluginPackage.Title = alreadyExistingDebugPluginPackage.Title;
                    manager.allPluginPackages.Remove(alreadyExistingDebugPluginPackage);
                }

                manager.allPluginPackages.Add(debugPluginPackage);
                manager.DebugPluginPackage = debugPluginPackage;
            }

            return manager;
        }

        /// <summary>
        /// Removing before reloading means an identity the aggregator no longer finds simply
        /// disappears from the set.
        /// </summary>
        public async Task AddPackagesAsync(PackageIdentity[] packages, CancellationToken cancellationToken)
        {
            RemovePackages(packages);
            foreach (var package in packages)
            {
                // With no debug package, the comparison yields null, so null != true is true and
                // every identity is processed.
                if (DebugPluginPackage?.Plugin?.Identity.Equals(package) != true)
                {
                    var (pluginPackageExists, pluginPackage) = await PluginPackageRepositoryAggregator.TryGetPluginPackageAsync(
                        this.settings,
                        package,
                        loggerCallback,
                        cancellationToken,
                        frameworkVersion);

                    if (pluginPackageExists)
                    {
                        this.allPluginPackages.Add(pluginPackage);
                    }
                }
            }
        }

        private void RemovePackages(params PackageIdentity[] packages)
        {
            foreach (var package in packages)
            {
                if (DebugPluginPackage?.Plugin?.Identity.Equals(package) != true)
                {
                    // Removes at most one entry per identity: the first one whose plugin identity
                    // matches.
                    var packageToRemove = this.allPluginPackages.FirstOrDefault(c => c.Plugin.Identity.Equals(package));
                    if (packageToRemove != null)
                        this.allPluginPackages.Remove(packageToRemove);
                }
            }
        }
    }
}
