/*
 * Keeps track of which plugin packages are in use, on top of a LocalPackageManager that restores
 * packages and records which ones are in use. Plugin descriptors sit in a set guarded by a lock,
 * and every derived view (functions, services, types) reads from a copied snapshot of that set.
 * The use methods restore a package first and then add descriptors for valid packages, raising
 * PluginsInUseChanged for each one added. Updates are only recorded in a separate set and leave
 * the in-use descriptors unchanged. Public removal publishes an undo entry on PluginChanges; its
 * Undo re-adds the package synchronously and its Redo removes it without publishing again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Packaging.Core;
using Newtonsoft.Json;
using NuGet.Versioning;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.API;
using Lanmeno.Beltaro.Packages.API.Server;
using Lanmeno.Beltaro.Undo;
namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    public class ComponentManager
    {
        private readonly IApplicationContext context;
        private readonly Action<string, TraceLevel> loggerCallback;
        private readonly DebugPackageSettings debugPackage;
        private readonly LocalPackageManager packageManager;
        /// <summary>
        /// Guards plugins everywhere, and guards updatedPlugins in Reset and
        /// RemoveComponentsInPlugin.
        /// </summary>
        private readonly object pluginsLockObject;
        private readonly HashSet<PluginDescriptor> plugins;
        /// <summary>
        /// Identities restored by UpdatePackageAsync, kept apart from the in-use descriptors;
        /// UpdatePackageAsync throws if a package with the same id (case-insensitive) is already
        /// recorded.
        /// </summary>
        private readonly HashSet<PackageIdentity> updatedPlugins;
        /// <summary>
        /// Publishes an undo entry for each removal made through the public RemovePackage.
        /// </summary>
        private readonly Subject<IUndoRedo> pluginChanges;
        
        private ComponentManager(string packageInstallPath, IApplicationContext context,
            Action<string, TraceLevel> loggerCallback, DebugPackageSettings debugPackage)
        {
            // The context is required because the constructor reads its Info and Settings; the
            // logger and debug settings may be null, which is Initialize's default.
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            this.loggerCallback = loggerCallback;
            this.debugPackage = debugPackage;

            // Hands the assembly resolve-path and redirect helpers to the package manager so it
            // can call them for plugin assemblies.
            var packageSettings = new PackageSettings
            {
                BeltaroPluginVersion = new NuGetVersion(context.Info.PluginVersion),
                PackageInstallPath = packageInstallPath,
                DebugPackage = this.debugPackage,
                AddResolvePaths = AssemblyHelpers.RegisterResolvePaths,
                RemoveResolvePaths = AssemblyHelpers.UnregisterResolvePaths,
                RegisterRedirect = AssemblyHelpers.RegisterRedirect
            };

            // Blocks on the asynchronous initialisation because a constructor cannot await;
            // Initialize is the only way to create an instance.
            packageManager = LocalPackageManager.InitializeAsync(
                packageSettings, this.loggerCallback, CancellationToken.None,
                this.context.Settings.PluginUpdateRepository, this.context.Info.FrameworkVersion).GetAwaiter().GetResult();
            pluginsLockObject = new object();
            plugins = new HashSet<PluginDescriptor>();
            updatedPlugins = new HashSet<PackageIdentity>();
            pluginChanges = new Subject<IUndoRedo>();
        }

        public IEnumerable<PluginDescriptor> Plugins
        {
            get
            {
                // Returns a copy taken under the lock, so callers can enumerate while other
                // threads add or remove plugins.
                lock (pluginsLockObject)
                    return plugins.ToList();
            }
        }
        public IEnumerable<PackageIdentity> ExternalPluginsInUse => 
            Plugins.Where(p => !p.IsBuiltIn).Select(p => p.Identity);
        /// <summary>
        /// Left outer join on lower-cased id: with Foo 1.0 in use and foo 1.2 recorded as updated,
        /// it yields foo 1.2; Bar 2.0 with no update yields Bar 2.0.
        /// </summary>
        public IEnumerable<PackageIdentity> ExternalPluginsInUseWithOutstandingUpdates => 
            ExternalPluginsInUse.GroupJoin(updatedPlugins, pluginInUse => pluginInUse.Id.ToLowerInvariant(),
                    updatedPlugin => updatedPlugin.Id.ToLowerInvariant(),
                    (pluginInUse, updates) => new {pluginInUse, updates})
                .SelectMany(a => a.updates.DefaultIfEmpty(), (a, update) => update ?? a.pluginInUse);
        /// <summary>
        /// Each of these views takes a fresh Plugins snapshot every time it is enumerated.
        /// </summary>
        public IEnumerable<FunctionItemDescriptor> Functions => Plugins.SelectMany(p => p.Functions);
        public IEnumerable<ServiceItemDescriptor> Services => Plugins.SelectMany(p => p.Services);
        public IEnumerable<TypeItemDescriptor> Types => Plugins.SelectMany(p => p.Types);
        public IEnumerable<TypeItemDescriptor> BuiltInTypes => Types.Where(t => t.Plugin.IsBuiltIn);
        public IObservable<IUndoRedo> PluginChanges => pluginChanges;

        public bool TryGetResolvedTypeName(string packageId, string typeName, out string resolvedTypeName)
        {
            resolvedTypeName = null;
            // Matches the package id case-insensitively; returns false when no plugin with that id
            // is in use, otherwise the plugin resolves the name.
            var resolved =
                Plugins.FirstOrDefault(p => p.Identity.Id.Equals(packageId, StringComparison.InvariantCultureIgnoreCase));
            return resolved?.TryGetResolvedTypeName(typeName, out resolvedTypeName) ?? false;
        }

        public async Task UpdatePackageAsync(PackageIdentity package, IProgress<string> progress, CancellationToken cancellationToken)
        {
            // Example: with 1.0 in use, requesting 2.0 restores and records it; a later request
            // for 3.0 throws until UndoUpdatePackage, RemovePackage or Reset clears the record.
            if (updatedPlugins.FirstOrDefault(p => p.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase)) != null)
                throw new Exception($"Plugin {package.Id} has already been updated.");

            var plugin = Plugins.FirstOrDefault(p => p.Identity.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase));
            if (plugin == null)
                throw new NotSupportedException("Can only update plugins that are in use.");
            if (plugin.Identity.Version > package.Version)
                throw new NotSupportedException("Plugin downgrading is not supported.");
            // An equal version needs no restore and is not recorded.
            if (plugin.Identity.Version == package.Version)
                return;
            
            await packageManager.RestoreAsync(new[] { package }, progress, cancellationToken);
            // Finds the restored package by exact identity, meaning both id and version.
            var restoredPlugin = packageManager.AllPackages.FirstOrDefault(p => p.Plugin.Identity.Equals(package));
            updatedPlugins.Add(restoredPlugin.Plugin.Identity);
        }

        public async Task UsePackageAsync(PackageIdentity package, IProgress<string> progress, CancellationToken cancellationToken)
        {
            // Any version of the same id already in use blocks this call, so switching versions
            // goes through UpdatePackageAsync instead.
            if (Plugins.FirstOrDefault(p => p.Identity.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase)) != null)
                throw new Exception($"Plugin {package.Id} is already in use.");

            await packageManager.RestoreAsync(new[] { package }, progress, cancellationToken);
            var restoredPackage = packageManager.AllPackages.FirstOrDefault(p => p.Plugin.Identity.Equals(package));
            await AddComponentsInPluginsAsync(new[] { restoredPackage }, cancellationToken);
        }

        public async Task ResetAndUsePackagesAsync(IEnumerable<PackageIdentity> packages, IProgress<string> progress = null, CancellationToken cancellationToken = default)
        {
            // All packages are restored before anything is cleared, so a failed restore leaves the
            // current plugins untouched.
            await packageManager.RestoreAsync(packages, progress, cancellationToken);
            // Reset also drops the built-in descriptor, which is added back before the external
            // packages.
            Reset();
            UseBuiltInComponents();
            // Order is preserved.
            IEnumerable<PluginPackage> packagesInUse =
                packages.Join(packageManager.AllPackages, packageToRestore => packageToRestore,
                    currentPackage => currentPackage.Plugin.Identity,
                    (packageToRestore, currentPackage) => currentPackage);
            // Requested identities with no match in AllPackages are dropped by the join without an
            // error.
            await AddComponentsInPluginsAsync(packagesInUse.ToArray(), cancellationToken);
        }

        public void RemovePackage(PackageIdentity package)
        {
            // The public overload always registers an undo entry.
            RemovePackage(package, true);
        }

        public void Reset()
        {
            bool anyPluginRemoved;
            lock (pluginsLockObject)
            {
                // The event fires only if at least one descriptor, built-in included, was actually
                // removed.
                anyPluginRemoved = plugins.Any();
                plugins.Clear();
                updatedPlugins.Clear();
            }
            packageManager.ClearPackagesInUse();
            if (anyPluginRemoved)
                PluginsInUseChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Marks a previously updated package as not updated.
        /// </summary>
        /// <param name="packageId">The ID of the package to be reset to not updated.</param>
        /// <returns><c>true</c> if the package was marked as not updated, <c>false</c> if the package was not found on the updated list.</returns>
        public bool UndoUpdatePackage(string packageId)
        {
            // Compares ids by lower-casing both sides; the result is true when at least one record
            // was removed.
            return updatedPlugins.RemoveWhere(p => p.Id.ToLowerInvariant() == packageId.ToLowerInvariant()) > 0;
        }

        /// <summary>
        /// Always raised with a null sender and empty arguments.
        /// </summary>
        public event EventHandler PluginsInUseChanged;

        public static ComponentManager Initialize(string packageInstallPath, IApplicationContext context,
            Action<string, TraceLevel> loggerCallback = null, DebugPackageSettings debugPackage = null)
        {
            return new ComponentManager(packageInstallPath, context, loggerCallback, debugPackage);
        }

        public void UseBuiltInComponents()
        {
            lock (pluginsLockObject)
                plugins.Add(PluginDescriptor.CreateBuiltIn(context));
            // Raised every time this method is called.
            PluginsInUseChanged?.Invoke(null, EventArgs.Empty);
        }

        public async Task UseUtilitiesComponent(IProgress<string> progress, CancellationToken token)
        {
            progress?.Report("Installing Default Plugins...");
            // Uses the highest version reported for the utilities package; UsePackageAsync throws
            // if any version of it is already in use.
            var identity = await GetUtilitiesPackageIdentity(token);
            await UsePackageAsync(identity, progress, token);
            progress?.Report("Installation Complete.");
        }

        /// <summary>
        /// Synchronous counterpart of UsePackageAsync, called from RemoveUndoRedo.Undo.
        /// </summary>
        private void UsePackage(PackageIdentity package)
        {
            if (Plugins.FirstOrDefault(p => p.Identity.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase)) != null)
                throw new Exception($"Plugin {package.Id} is already in use.");

            // Prevent the synchronisation context from blocking when we await
            var tempContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                packageManager.RestoreAsync(new[] { package }, null, CancellationToken.None).GetAwaiter().GetResult();
            }
            finally
            {
                // Runs in finally, so the caller's context comes back even when the restore
                // throws.
                SynchronizationContext.SetSynchronizationContext(tempContext);
            }
            var restoredPackage = packageManager.AllPackages.FirstOrDefault(p => p.Plugin.Identity.Equals(package));
            AddComponentsInPlugins(new[] { restoredPackage });
        }

        /// <summary>
        /// registerUndo is false when called from Redo, so redoing a removal does not publish a
        /// second undo entry.
        /// </summary>
        private void RemovePackage(PackageIdentity package, bool registerUndo)
        {
            var pluginPackage = packageManager.AllPackages.FirstOrDefault(p => p.Plugin.Identity.Equals(package));
            RemoveComponentsInPlugin(pluginPackage);
            if (registerUndo)
                pluginChanges.OnNext(new RemoveUndoRedo(this, package));
        }

        private void AddComponentsInPlugins(PluginPackage[] pluginPackages)
        {
            foreach (var pluginPackage in pluginPackages)
            {
                // Packages that are not valid are skipped silently; the event fires once for each
                // package that is added.
                if (pluginPackage.IsValid)
                {
                    packageManager.AddPackageToUse(pluginPackage);
                    lock (pluginsLockObject)
                        plugins.Add(PluginDescriptor.Create(pluginPackage));
                    PluginsInUseChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        private async Task AddComponentsInPluginsAsync(PluginPackage[] pluginPackages, CancellationToken cancellationToken)
        {
            // The token is only passed to Task.Run, so it can stop the work from starting but does
            // not interrupt it once it runs.
            await Task.Run(() => AddComponentsInPlugins(pluginPackages), cancellationToken);
        }

        private void RemoveComponentsInPlugin(PluginPackage pluginPackage)
        {
            var anyPluginRemoved = false;
            lock (pluginsLockObject)
            {
                var plugin = plugins.FirstOrDefault(p => p.Identity.Equals(pluginPackage.Plugin.Identity));
                if (plugin != null)
                {
                    plugins.Remove(plugin);
                    anyPluginRemoved = true;
                }

                // The update record is matched by id alone, so any recorded newer version is
                // forgotten along with the plugin.
                var updatedPlugin = updatedPlugins.FirstOrDefault(p =>
                    p.Id.Equals(pluginPackage.Plugin.Identity.Id, StringComparison.InvariantCultureIgnoreCase));
                if (updatedPlugin != null)
                    updatedPlugins.Remove(updatedPlugin);
            }
            // The package manager is told to stop using the package even when no matching
            // descriptor was found.
            packageManager.RemovePackageInUse(pluginPackage);
            if (anyPluginRemoved)
                PluginsInUseChanged?.Invoke(null, EventArgs.Empty);
        }

        private async Task<PackageIdentity> GetUtilitiesPackageIdentity(CancellationToken token)
        {
            const string utilitiesPackageId = "Lanmeno.Beltaro.Components.Utilities";
            // A separate PackageManager is built on each call to query the available versions from
            // the plugin update repository.
            var packageManager = new PackageManager(debugPackage, loggerCallback, context.Data.UserDataPath,
                context.Info.ApplicationVersion, context.Info.PluginVersion,
                context.Info.FrameworkVersion, context.Settings.PluginUpdateRepository);
            var versions = await packageManager.GetPackageVersionsAsync(utilitiesPackageId, null, token);
            return new PackageIdentity(utilitiesPackageId, versions.Max());
        }
        
        /// <summary>
        /// Undo entry for a removal: Undo puts the package back in use and Redo removes it again.
        /// </summary>
        private class RemoveUndoRedo : IUndoRedo
        {
            private readonly ComponentManager componentManager;
            private readonly PackageIdentity package;

            public RemoveUndoRedo(ComponentManager componentManager, PackageIdentity package)
            {
                this.componentManager = componentManager;
                this.package = package;
            }
            
            public void Redo()
            {
                componentManager.RemovePackage(package, false);
            }

            public void Undo()
            {
                componentManager.UsePackage(package);
            }
        }
    }
}
