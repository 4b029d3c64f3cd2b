using NuGet.Protocol.Core.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.Packages.API.Logging;
using NuGet.Common;
using NuGet.Configuration;
using NuGet.Packaging;
using NuGet.Protocol;
using Lanmeno.Beltaro.Packages.API.Extensions;

namespace Lanmeno.Beltaro.Packages.API
{
    /// <summary>
    /// Tracks which plugin packages are in use and keeps the host's resolve paths in step with that
    /// set.
    /// </summary>
    public class LocalPackageManager
    {
        private readonly PackageSettings packageSettings;
        private readonly Action<string, TraceLevel> loggerCallback;
        private readonly string pluginUpdateRepository;
        private readonly FrameworkName frameworkVersion;
        private readonly HashSet<PluginPackage> packagesInUse;
        private PluginPackageManager pluginPackageManager;

        private LocalPackageManager(PackageSettings packageSettings, Action<string, TraceLevel> loggerCallback, string pluginUpdateRepository, FrameworkName frameworkVersion)
        {
            this.packageSettings = packageSettings ?? throw new ArgumentNullException(nameof(packageSettings));
            this.loggerCallback = loggerCallback;
            this.pluginUpdateRepository = pluginUpdateRepository;
            this.frameworkVersion = frameworkVersion;
            this.packagesInUse = new HashSet<PluginPackage>();
        }

        /// <summary>
        ///     All plugin packages that can be downloaded and used
        /// </summary>
        public IReadOnlyCollection<PluginPackage> AllPackages => this.pluginPackageManager.Packages;

        /// <summary>
        ///     All packages currently in use.
        /// </summary>
        public IReadOnlyCollection<PluginPackage> PackagesInUse => packagesInUse;

        /// <summary>
        /// Adds package to packages currently in use based on the given PackageIdentity
        /// </summary>
        /// <param name="pluginPackage"></param>
        public void AddPackageToUse(PluginPackage pluginPackage)
        {
            // Invalid plugins have no resolve paths, so they are rejected rather than added
            // without any folders.
            if (!pluginPackage.IsValid)
                throw new NotSupportedException($"Cannot use invalid plugin {pluginPackage.Plugin.Identity}.");

            if (this.packagesInUse.FirstOrDefault(p => p.Plugin.Identity.Equals(pluginPackage.Plugin.Identity)) != null)
                throw new Exception($"Plugin {pluginPackage.Plugin.Identity} is already in use.");

            // Only one version of a plugin id may be in use, because their folders would compete
            // in the host's resolver.
            if (this.packagesInUse.FirstOrDefault(p => p.Plugin.Identity.Id.Equals(pluginPackage.Plugin.Identity.Id, StringComparison.InvariantCultureIgnoreCase)) != null)
                throw new Exception($"Another version of plugin {pluginPackage.Plugin.Identity} is already in use.");

            // Paths are registered before the package joins the set. If the callback throws, the
            // set is left unchanged.
            packageSettings.AddResolvePaths(GetResolvePaths(pluginPackage));
            this.packagesInUse.Add(pluginPackage);
        }

        /// <summary>
        /// Remove package from packages in use based on the given PackageIdentity
        /// </summary>
        /// <param name="pluginPackage"></param>
        public void RemovePackageInUse(PluginPackage pluginPackage)
        {
            if (!this.packagesInUse.Any(p => p.Plugin.Identity.Equals(pluginPackage.Plugin.Identity)))
                return;

            // Only paths no other in-use plugin needs are dropped. This must run while the package
            // is still in the set, because GetUniqueInUseResolvePaths excludes it by reference.
            packageSettings.RemoveResolvePaths(GetUniqueInUseResolvePaths(pluginPackage));
            this.packagesInUse.Remove(pluginPackage);
        }

        public void ClearPackagesInUse()
        {
            // Iterates over a copy, because RemovePackageInUse changes the set.
            foreach (var package in this.packagesInUse.ToList())
                RemovePackageInUse(package);
        }

        /// <summary>
        /// Restore specified packages and their dependency graph. Expectation is that no package referenced here is in the cache. Cached packages can be removed using the UninstallPackages method before restore.
        /// </summary>
        /// <param name="packages">The packages to download and restore.</param>
        /// <param name="progress">An instance for handling progress updates.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task RestoreAsync(IEnumerable<PackageIdentity> packages, IProgress<string> progress, CancellationToken cancellationToken)
        {
            // The debug plugin is loaded from its local folder and is never restored from a feed.
            if (this.pluginPackageManager.DebugPluginPackage != null)
                packages = packages?.Except(new[] { this.pluginPackageManager.DebugPluginPackage.Plugin.Identity });

            // Nothing is restored when the debug plugin was the only item or the list is empty.
            if (packages == null || !packages.Any())
                return;

            var progressInfoBase = packages.Count() == 1 ? $"Restoring plugin {packages.First().Id}." : $"Restoring {packages.Count()} plugins.";
            void reportProgress(string message, TraceLevel traceLevel)
            {
                var progressMessage = progressInfoBase + Environment.NewLine + message;
                progress?.Report(progressMessage);
                loggerCallback?.Invoke(message, traceLevel);
            }
            // The restore of the current package manager: the exact versions, with the lowest
            // versions of their dependencies, into the package install path.
            progress?.Report(progressInfoBase);
            await new global::Lanmeno.Beltaro.Packages.Api.Client.NuGet.PackageManager(this.packageSettings.PackageInstallPath,
                new global::Lanmeno.Beltaro.Packages.Api.Server.NuGetRepositories(this.pluginUpdateRepository, false),
                frameworkVersion.ToNuGetFramework(), reportProgress).RestoreAsync(packages, progress, cancellationToken);

            progress?.Report($"Restore completed successfully.");

            // Packages already known, including as dependencies of other plugins, are not looked
            // up again. The rest are read back from the install path and added.
            var restoredPackages = this.pluginPackageManager.Packages.SelectMany(p => p.GetIdentities()).Distinct().ToArray();
            var packagesToAdd = packages.Except(restoredPackages).ToArray();
            await this.pluginPackageManager.AddPackagesAsync(packagesToAdd, cancellationToken);
        }

        public static async Task<LocalPackageManager> InitializeAsync(
            PackageSettings packageSettings,
            Action<string, TraceLevel> loggerCallback,
            CancellationToken cancellationToken,
            string pluginUpdateRepository,
            FrameworkName frameworkVersion)
        {
            // pluginPackageManager is set here, so members that use it only work on instances made
            // through InitializeAsync.
            var manager = new LocalPackageManager(packageSettings, loggerCallback, pluginUpdateRepository, frameworkVersion);
            manager.pluginPackageManager = await PluginPackageManager.InitializeAsync(
                manager.packageSettings,
                manager.loggerCallback,
                cancellationToken,
                frameworkVersion);

            return manager;
        }

        /// <summary>
        ///     Gets unique (e.g., not contained in another plugin's dependencies) resolve paths for the plugin.
        /// </summary>
        private string[] GetUniqueInUseResolvePaths(PluginPackage pluginPackage)
        {
            if (!pluginPackage.IsValid)
                return new string[0];

            // Paths are compared case-insensitively when gathering them but case-sensitively in
            // the Except below. A path that differs only in case is still treated as unique.
            var allOtherResolvePaths = PackagesInUse
                .Except(new[] { pluginPackage })
                .SelectMany(p => GetResolvePaths(p))
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .ToArray();

            var resolvePaths = GetResolvePaths(pluginPackage);
            return resolvePaths.Except(allOtherResolvePaths).ToArray();
        }

        /// <summary>
        ///     Gets all resolve paths for the specified plugin (both the plugin itself, and the dependencies).
        /// </summary>
        private string[] GetResolvePaths(PluginPackage pluginPackage)
        {
            if (!pluginPackage.IsValid)
                return new string[0];

            // The plugin's own folder comes first, followed by its dependency folders.
            return Enumerable
                .Repeat(pluginPackage.GetPluginSearchDirectory(), 1)
                .Concat(pluginPackage.GetDependenciesSearchDirectories())
                .ToArray();
        }
    }
}
