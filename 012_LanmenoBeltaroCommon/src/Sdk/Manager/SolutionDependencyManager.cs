/*
 * Keeps the set of solution dependency packages in use, backed by a
 * SolutionDependencyPackageManager built from the application context's feed and version settings.
 * Packages are restored first, and only then is the set reset and refilled from the restored
 * entries, so a restore that throws leaves the previous set intact. ResetAndUseLatestPackagesAsync
 * first asks the solution dependency feed for its latest packages.
 */
using System.Diagnostics;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Packages.Api.Client.NuGet;
using Lanmeno.Beltaro.Packages.Api.Server;

namespace Lanmeno.Beltaro.Common.Sdk.Manager;

public sealed class SolutionDependencyManager : PackageManager<SolutionDependencyPackageManager, SolutionDependencyPackage>
{
    private readonly IApplicationContext context;
    private readonly Action<string, TraceLevel> loggerCallback;
    private readonly HashSet<SolutionDependencyPackage> dependencies = [];
    private readonly SolutionDependencyPackageManager packageManager;

    public SolutionDependencyManager(string packageInstallPath,
                                     IApplicationContext context,
                                     PackageLoadContextProvider packageLoadContextProvider,
                                     Func<System.Reflection.AssemblyName, bool> resolveInLoadContext,
                                     Action<string, TraceLevel> loggerCallback)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.loggerCallback = loggerCallback;

        packageManager = new SolutionDependencyPackageManager(packageInstallPath, context.Settings.BeltaroNuGetUri, context.Settings.IsOfflinePackageSource,
                                                              context.Info.FrameworkVersion, context.Info.PluginVersion, context.Info.StandardPluginVersion,
                                                              context.Info.AsyncPluginVersion, context.Info.CompilationVersion, resolveInLoadContext, loggerCallback,
                                                              packageLoadContextProvider);
    }

    /// <summary>
    /// Exposes the live set rather than a copy, and nothing here locks it.
    /// </summary>
    public IReadOnlyCollection<SolutionDependencyPackage> Dependencies => dependencies;

    public override IEnumerable<BeltaroPackage> PackagesInUse => Dependencies;

    protected override SolutionDependencyPackageManager BeltaroPackageManager => packageManager;

    protected override IEnumerable<SolutionDependencyPackage> InstalledPackages => Dependencies;

    /// <summary>
    /// Queries the feed, then uses every identity it returns, replacing the current set.
    /// </summary>
    public async Task<PackageRestoreResult> ResetAndUseLatestPackagesAsync(IProgress<string> progress, CancellationToken cancellationToken, bool allowWarnings = false)
    {
        var packages = await GetLatestPackagesAsync(cancellationToken);

        return await ResetAndUsePackagesAsync(packages, progress, cancellationToken, allowWarnings);
    }

    public async Task<PackageRestoreResult> ResetAndUsePackagesAsync(IEnumerable<PackageIdentity> packages, IProgress<string> progress, CancellationToken cancellationToken, bool allowWarnings = false)
    {
        // Restores all requested packages before touching the set; the restore result, including
        // any warnings allowed through, is returned to the caller.
        var restoreResult = await packageManager.RestoreAsync(packages, progress, cancellationToken, allowWarnings);

        ResetAndAdd(packages.Select(p => packageManager[p]));

        return restoreResult;
    }

    /// <summary>
    /// Runs the base reset first, then empties the set.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        dependencies.Clear();
    }

    /// <summary>
    /// The lazy query passed in reads the package manager's indexer while the set is refilled,
    /// after the clear.
    /// </summary>
    private void ResetAndAdd(IEnumerable<SolutionDependencyPackage> dependencyPackages)
    {
        Reset();

        foreach (var package in dependencyPackages)
            dependencies.Add(package);
    }

    private async Task<IEnumerable<PackageIdentity>> GetLatestPackagesAsync(CancellationToken cancellationToken)
    {
        var packages = await context.CreateSolutionDependencyFeed(loggerCallback)
                                    .GetLatestPackagesAsync(cancellationToken);

        return packages.Select(p => p.Identity);
    }
}
