/*
 * Tracks which plugin packages are in use: it restores them through a plugin package manager and
 * keeps one descriptor per loaded plugin in a lock-guarded set, whose snapshots feed the function,
 * service and type listings. Using a package restores it, records the interface dependency
 * packages found in its resolve folders, then adds its descriptor on a worker thread and raises
 * PluginsInUseChanged. Removing a package drops its descriptor and publishes an undo/redo entry on
 * PluginChanges. Undoing re-adds the package synchronously, and redoing removes it without
 * publishing again. ProviderDetails copies display data from a function or service provider.
 */
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.StandardComponent;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Packages.Api.Server;
using Lanmeno.Beltaro.Undo;
using IServiceProvider = Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider;

namespace Lanmeno.Beltaro.Common.Sdk.Manager;

/// <summary>
/// Hands the base PackageManager the plugin package manager and the packages behind the current
/// descriptors; PackagesInUse also includes the dependency packages.
/// </summary>
public sealed class PluginManager : PackageManager<PluginPackageManager, PluginPackage>
{
    /// <summary>
    /// Matches a package folder segment shaped "\&lt;id&gt;\&lt;version&gt;\", where the version
    /// has three or four numeric parts and an optional prerelease tag. For example
    /// "...\Lanmeno.Beltaro.Interfaces.Plugins\1.2.3\lib" yields that id and version 1.2.3. The
    /// lookarounds demand a path separator (backslash or slash) on both sides.
    /// </summary>
    private static readonly Regex packageIdentityRegex = new(@"(?<=[\\/])(?<packageId>[\w\.-]+)[\\/](?<packageVersion>\d+(\.\d+){2,3}(-[\w\.-]+)?)(?=[\\/])", RegexOptions.Compiled);

    private readonly IApplicationContext context;
    private readonly Action<string, TraceLevel> loggerCallback;
    private readonly DebugPluginPackage debugPluginPackage;
    private readonly PluginDependencyPackageManager dependencyPackageManager;
    private readonly PluginPackageManager pluginPackageManager;
    /// <summary>
    /// Raised with a null sender after each added descriptor, after a removal that found its
    /// plugin, and after a Reset that cleared at least one descriptor.
    /// </summary>
    public EventHandler PluginsInUseChanged;
    /// <summary>
    /// Filled by AddDependencyPackages when a package is used through the async paths; it is read
    /// and written without pluginsLockObject.
    /// </summary>
    private readonly HashSet<PluginDependencyPackage> pluginDependencies = [];
    private readonly object pluginsLockObject = new();
    /// <summary>
    /// Guarded by pluginsLockObject; readers go through Plugins, which copies the set under that
    /// lock.
    /// </summary>
    private readonly HashSet<PluginDescriptor> plugins = [];
    /// <summary>
    /// Carries one RemoveUndoRedo for each removal made through the public RemovePackage.
    /// </summary>
    private readonly Subject<IUndoRedo> pluginChanges = new();

    public PluginManager(string packageInstallPath,
                         IApplicationContext context,
                         PackageLoadContextProvider packageLoadContextProvider,
                         Func<System.Reflection.AssemblyName, bool> resolveInLoadContext = null,
                         Action<string, TraceLevel> loggerCallback = null,
                         DebugPluginPackage debugPluginPackage = null)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.loggerCallback = loggerCallback;
        this.debugPluginPackage = debugPluginPackage;

        // Both managers share the install path, feed URI, offline flag, resolver, logger and
        // load-context provider; only the plugin manager also gets the plugin API versions and the
        // debug package.
        dependencyPackageManager = new PluginDependencyPackageManager(packageInstallPath, this.context.Settings.BeltaroNuGetUri, this.context.Settings.IsOfflinePackageSource,
                                                                      this.context.Info.FrameworkVersion, resolveInLoadContext, loggerCallback,
                                                                      packageLoadContextProvider);
        pluginPackageManager = new PluginPackageManager(packageInstallPath, this.context.Settings.BeltaroNuGetUri, this.context.Settings.IsOfflinePackageSource,
                                                        this.context.Info.FrameworkVersion, this.context.Info.PluginVersion, this.context.Info.StandardPluginVersion,
                                                        this.context.Info.AsyncPluginVersion, debugPluginPackage, resolveInLoadContext, loggerCallback,
                                                        packageLoadContextProvider);
    }

    public IEnumerable<PluginDescriptor> Plugins
    {
        get
        {
            // Copies the set under the lock, so callers enumerate a snapshot while
            // AddComponentsInPlugins, which runs inside Task.Run, may be changing the set.
            lock (pluginsLockObject)
                return plugins.ToList();
        }
    }

    /// <summary>
    /// Takes a fresh Plugins snapshot each time it is enumerated, as do Services and Types.
    /// </summary>
    public IEnumerable<FunctionItemDescriptor> Functions => Plugins.SelectMany(p => p.Functions);

    public IEnumerable<ServiceItemDescriptor> Services => Plugins.SelectMany(p => p.Services);

    public IEnumerable<TypeItemDescriptor> Types => Plugins.SelectMany(p => p.Types);

    public IEnumerable<TypeItemDescriptor> StandardTypes => Types.Where(t => t.Plugin.IsStandardPlugin());

    public IObservable<IUndoRedo> PluginChanges => pluginChanges;

    public override IEnumerable<BeltaroPackage> PackagesInUse => pluginDependencies.Cast<BeltaroPackage>().Concat(Plugins.Select(p => p.PluginPackage));

    protected override PluginPackageManager BeltaroPackageManager => pluginPackageManager;

    protected override IEnumerable<PluginPackage> InstalledPackages => Plugins.Select(p => p.PluginPackage);

    /// <summary>
    /// Tries each plugin in snapshot order and stops at the first success. With no plugins it
    /// returns false with null; otherwise the output is whatever the last attempted plugin wrote.
    /// </summary>
    public bool TryGetResolvedTypeName(string typeName, out string resolvedTypeName)
    {
        resolvedTypeName = null;

        var success = false;

        foreach (var plugin in Plugins)
        {
            success = plugin.TryGetResolvedTypeName(typeName, out resolvedTypeName);

            if (success) break;
        }

        return success;
    }

    public async Task UsePackageAsync(PackageIdentity package, IProgress<string> progress, CancellationToken cancellationToken)
    {
        // Compares only the id, ignoring case and version, so a different version of a plugin
        // already in use is also rejected until the old one is removed.
        if (Plugins.FirstOrDefault(p => p.Identity.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase)) != null)
            throw new Exception($"Plugin {package.Id} is already in use.");

        await pluginPackageManager.RestoreAsync([package], progress, cancellationToken);

        // Only valid after RestoreAsync, which makes the restored package available through the
        // indexer.
        var loadedPlugin = pluginPackageManager[package];

        AddDependencyPackages(loadedPlugin);

        await AddComponentsInPluginsAsync([loadedPlugin], cancellationToken);
    }

    /// <summary>
    /// The restore runs before Reset, so a restore that throws leaves the current plugins in place.
    /// There is no duplicate-id check here, and the restore result is returned for the caller to
    /// inspect.
    /// </summary>
    public async Task<Packages.Api.Client.NuGet.PackageRestoreResult> ResetAndUsePackagesAsync(IEnumerable<PackageIdentity> packages, IProgress<string> progress, CancellationToken cancellationToken, bool allowWarnings = false)
    {
        var restoreResult = await pluginPackageManager.RestoreAsync(packages, progress, cancellationToken, allowWarnings);

        Reset();

        var loadedPlugins = packages.Select(p => pluginPackageManager[p]).ToArray();

        foreach (var plugin in loadedPlugins)
            AddDependencyPackages(plugin);

        await AddComponentsInPluginsAsync(loadedPlugins, cancellationToken);

        return restoreResult;
    }

    /// <summary>
    /// User-facing removal always publishes an undo entry.
    /// </summary>
    public void RemovePackage(PackageIdentity package)
    {
        RemovePackage(package, true);
    }

    public override void Reset()
    {
        base.Reset();

        bool removedComponents;

        // Clears under the lock but raises the event outside it, and only when something was
        // cleared, so resetting an empty manager raises nothing.
        lock (pluginsLockObject)
        {
            removedComponents = plugins.Any();

            plugins.Clear();
        }

        if (removedComponents)
            PluginsInUseChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Installs whichever package the plugin feed lists first for that id; UsePackageAsync throws
    /// if a plugin with that id is already in use.
    /// </summary>
    public async Task UseStandardPlugin(IProgress<string> progress, CancellationToken token)
    {
        progress?.Report("Installing Default Plugins...");

        var package = await GetLatestPackageAsync("Lanmeno.Beltaro.Plugins.Standard", token);
        await UsePackageAsync(package, progress, token);

        progress?.Report("Installation Complete.");
    }

    public async Task UseUtilitiesPlugin(IProgress<string> progress, CancellationToken token)
    {
        progress?.Report("Installing Default Plugins...");

        var package = await GetLatestPackageAsync("Lanmeno.Beltaro.Plugins.Utilities", token);
        await UsePackageAsync(package, progress, token);

        progress?.Report("Installation Complete.");
    }

    /// <summary>
    /// Turns each resolve folder of the plugin into a package identity and keeps only the interface
    /// dependencies. The query is lazy, so a folder the regex cannot parse throws partway through
    /// the loop, after any earlier matches were already added.
    /// </summary>
    private void AddDependencyPackages(PluginPackage pluginPackage)
    {
        static PackageIdentity ParsePackageFolderPath(string folderPath)
        {
            var match = packageIdentityRegex.Match(folderPath);

            if (!match.Success) throw new Exception($"Invalid package folder path: [{folderPath}].");

            return new PackageIdentity(match.Groups["packageId"].Value, NuGet.Versioning.NuGetVersion.Parse(match.Groups["packageVersion"].Value));
        }

        static bool IsDependencyPackage(PackageIdentity packageIdentity)
        {
            // A case-insensitive prefix test, so any id beginning with this text counts.
            return packageIdentity.Id.StartsWith("Lanmeno.Beltaro.Interfaces.Plugins", StringComparison.InvariantCultureIgnoreCase);
        }

        var packageIdentities = pluginPackage.DependencyResolvePaths
                                             .Select(ParsePackageFolderPath)
                                             .Where(IsDependencyPackage);

        foreach (var packageIdentity in packageIdentities)
            pluginDependencies.Add(dependencyPackageManager[packageIdentity]);
    }

    /// <summary>
    /// Synchronous use, called by Undo; it blocks on the restore and adds the descriptor on the
    /// calling thread.
    /// </summary>
    private void UsePackage(PackageIdentity package)
    {
        if (Plugins.FirstOrDefault(p => p.Identity.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase)) != null)
            throw new Exception($"Plugin {package.Id} is already in use.");

        var synchronizationContext = SynchronizationContext.Current;

        // Unset the synchronization context so we don't block on UI thread
        SynchronizationContext.SetSynchronizationContext(null);
        
        try
        {
            pluginPackageManager.RestoreAsync([package], null, CancellationToken.None).GetAwaiter().GetResult();
        }
        finally
        {
            // Runs even when the restore throws, so the caller's synchronization context is always
            // put back.
            SynchronizationContext.SetSynchronizationContext(synchronizationContext);
        }

        AddComponentsInPlugins([pluginPackageManager[package]]);
    }

    /// <summary>
    /// registerUndo is false when Redo replays a removal, so replaying does not publish another
    /// undo entry.
    /// </summary>
    private void RemovePackage(PackageIdentity package, bool registerUndo)
    {
        RemoveComponentsInPlugin(pluginPackageManager[package]);

        if (registerUndo)
            pluginChanges.OnNext(new RemoveUndoRedo(this, package));
    }

    /// <summary>
    /// The lock is taken per package, and the event fires once per package outside the lock.
    /// </summary>
    private void AddComponentsInPlugins(PluginPackage[] pluginPackages)
    {
        foreach (var package in pluginPackages)
        {
            lock (pluginsLockObject)
                plugins.Add(new PluginDescriptor(package));

            PluginsInUseChanged?.Invoke(null, EventArgs.Empty);
        }
    }

    private async Task AddComponentsInPluginsAsync(PluginPackage[] pluginPackages, CancellationToken cancellationToken)
    {
        // The token only stops the work if it is already cancelled before the task starts.
        await Task.Run(() => AddComponentsInPlugins(pluginPackages), cancellationToken);
    }

    private void RemoveComponentsInPlugin(PluginPackage pluginPackage)
    {
        var pluginRemoved = false;

        lock (pluginsLockObject)
        {
            // Matches on the full identity, id and version, so removing a version that is not
            // loaded changes nothing and raises no event.
            var plugin = plugins.FirstOrDefault(p => p.Identity.Equals(pluginPackage.Identity));

            if (plugin != null)
            {
                plugins.Remove(plugin);

                pluginRemoved = true;
            }
        }

        if (pluginRemoved)
            PluginsInUseChanged?.Invoke(null, EventArgs.Empty);
    }

    private async Task<PackageIdentity> GetLatestPackageAsync(string packageId, CancellationToken token)
    {
        var plugin = await context.CreatePluginFeed(debugPluginPackage, loggerCallback)
                                  .GetPackagesAsync(packageId, token);

        // Returns the first package in feed order; an empty feed result makes First throw
        // InvalidOperationException.
        return plugin.First().Identity;
    }

    /// <summary>
    /// Undo entry for a removal: Undo uses the package again and Redo removes it again without
    /// publishing.
    /// </summary>
    private class RemoveUndoRedo : IUndoRedo
    {
        private readonly PluginManager pluginManager;
        private readonly PackageIdentity package;

        public RemoveUndoRedo(PluginManager componentManager, PackageIdentity package)
        {
            pluginManager = componentManager;
            this.package = package;
        }

        public void Redo()
        {
            pluginManager.RemovePackage(package, false);
        }

        public void Undo()
        {
            pluginManager.UsePackage(package);
        }
    }
}

/// <summary>
/// Display data copied once from a function or service provider, including its concrete runtime
/// type.
/// </summary>
internal sealed class ProviderDetails
{
    public ProviderDetails(IFunctionProvider provider)
    {
        Name = provider.Name;
        Category = provider.Category;
        SearchKeywords = provider.SearchKeywords;
        // Providers that are not standard components count as visible, but any obsolete provider
        // is hidden; for example, a standard provider with IsVisible true that is obsolete ends up
        // false.
        IsVisible = ((provider as IStandardComponentProvider)?.IsVisible ?? true) && !provider.IsObsolete();
        // Null for providers that are not standard components.
        IconResourcePath = (provider as IStandardComponentProvider)?.IconResourcePath;
        ProviderType = provider.GetType();
    }

    /// <summary>
    /// Same copying rules as the function provider constructor, applied to a service provider.
    /// </summary>
    public ProviderDetails(IServiceProvider provider)
    {
        Name = provider.Name;
        Category = provider.Category;
        SearchKeywords = provider.SearchKeywords;
        IsVisible = ((provider as IStandardComponentProvider)?.IsVisible ?? true) && !provider.IsObsolete();
        IconResourcePath = (provider as IStandardComponentProvider)?.IconResourcePath;
        ProviderType = provider.GetType();
    }

    public string Name { get; }
    public string Category { get; }
    public string SearchKeywords { get; }
    public bool IsVisible { get; }
    public string IconResourcePath { get; }
    public Type ProviderType { get; }
}
