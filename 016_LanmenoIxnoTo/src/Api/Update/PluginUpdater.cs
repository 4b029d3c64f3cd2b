/*
 * Brings a solution file's plugin and dependency packages up to the supplied versions and writes
 * the solution back to disk. The static entry point compares the package info from the file's
 * metadata against the up-to-date packages and throws when nothing changes. Otherwise it creates
 * an instance that loads the updated plugins and dependencies, then reads the solution through
 * them. Package info and the solution are saved only when that read reports no data errors. Both
 * managers are reset afterwards, and the load context provider and loading scope are disposed when
 * the method ends.
 */
using NuGet.Packaging.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Packages.Api.Client.NuGet;
using Solution = Lanmeno.Beltaro.Domain.Solution;
using Lanmeno.IxnoTo.Api.Secrets;
using Lanmeno.Beltaro.Persistence.Helpers;

namespace Lanmeno.IxnoTo.Api.Update
{
    class PluginUpdater
    {
        private readonly string solutionFilePath;
        private readonly IApplicationContext context;
        private readonly Func<AssemblyName, bool> resolveInLoadContext;
        private readonly IProgress<string> progress;

        /// <summary>
        /// Fails early if the solution file is missing and requires a context, while
        /// resolveInLoadContext and progress are stored unchecked; progress may be null because
        /// every report uses the null-conditional call.
        /// </summary>
        private PluginUpdater(string solutionFilePath, IApplicationContext context, Func<AssemblyName, bool> resolveInLoadContext, IProgress<string> progress)
        {
            if (!File.Exists(solutionFilePath))
            {
                throw new FileNotFoundException($"Solution file {solutionFilePath} does not exist.");
            }

            this.solutionFilePath = solutionFilePath;
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            this.resolveInLoadContext = resolveInLoadContext;
            this.progress = progress;
        }

        /// <returns>Whether the solution was updated.</returns>
        public static async Task<(bool, IEnumerable<Persistence.SolutionReader.DataError>)> TryUpdateSolutionAsync(string solutionFilePath, IEnumerable<PackageIdentity> upToDatePluginPackages, IEnumerable<PackageIdentity> upToDateSolutionDependencyPackages, IApplicationContext context, Func<AssemblyName, bool> resolveInLoadContext, IProgress<string> progress, DebugPluginPackage debugPluginPackage)
        {
            // The package info comes from the file's metadata as refreshed through the context,
            // and it is the baseline that the supplied up-to-date packages are compared against.
            var solutionPackageInfo = SolutionMetadata.Load(solutionFilePath).GetUpdatedSolutionPackageInfo(context);
            // An unchanged package set throws instead of returning false, so a false first tuple
            // item from this method only ever means the solution read reported data errors.
            if (!TryUpdateSolutionPackageInfo(solutionPackageInfo, upToDatePluginPackages, upToDateSolutionDependencyPackages, out var updatedSolutionPackageInfo))
            {
                throw new Exception("No package update to apply were found.");
            }
            return await new PluginUpdater(solutionFilePath, context, resolveInLoadContext, progress).TryUpdateSolutionAsync(updatedSolutionPackageInfo, debugPluginPackage).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies plugin updates first and then dependency updates to that result; for example,
        /// unchanged plugins plus one newer dependency still returns true.
        /// </summary>
        private static bool TryUpdateSolutionPackageInfo(SolutionPackageInfo solutionPackageInfo, IEnumerable<PackageIdentity> upToDatePluginPackages,
            IEnumerable<PackageIdentity> upToDateSolutionDependencyPackages, out SolutionPackageInfo updatedSolutionPackageInfo)
        {
            updatedSolutionPackageInfo = solutionPackageInfo.UpdatePluginPackages(upToDatePluginPackages, out var pluginsUpdated)
                .UpdateDependencyPackages(upToDateSolutionDependencyPackages, out var dependenciesUpdated);
            return pluginsUpdated || dependenciesUpdated;
        }

        /// <returns>Whether the solution was updated.</returns>
        private async Task<(bool, IEnumerable<Persistence.SolutionReader.DataError>)> TryUpdateSolutionAsync(SolutionPackageInfo solutionPackageInfo, DebugPluginPackage debugPluginPackage)
        {
            // The provider is shared by both managers and stays alive until this method returns,
            // after both Reset calls.
            using var loadContextProvider = new PackageLoadContextProvider();
            var solutionDependencyManager = new SolutionDependencyManager(new Configuration(context).PackageInstallPath, context, loadContextProvider, resolveInLoadContext, null);
            var pluginManager = CreatePluginManager(loadContextProvider, debugPluginPackage);
            // The loading scope is created only after both managers exist and stays open through
            // loading and saving.
            using var packageAssembliesLoadingScope = PackageAssembliesLoadingScopeHelpers.Create(solutionDependencyManager, pluginManager);
            (var solution, var dataErrors) = await LoadSolutionAsync(solutionPackageInfo, solutionDependencyManager, pluginManager).ConfigureAwait(false);
            // Writing only after an error-free read keeps a partially read solution from
            // overwriting the file.
            if (!dataErrors.Any())
            {
                SaveSolutionPackageInfo(solutionPackageInfo);
                SaveSolution(solution, solutionDependencyManager, pluginManager);
            }
            // Both managers are reset on success and on data errors alike.
            solutionDependencyManager.Reset();
            pluginManager.Reset();
            return (!dataErrors.Any(), dataErrors);
        }

        private PluginManager CreatePluginManager(PackageLoadContextProvider loadContextProvider, DebugPluginPackage debugPluginPackage)
        {
            var pluginManager = new PluginManager(new Configuration(context).PackageInstallPath, context, loadContextProvider, resolveInLoadContext, debugPluginPackage: debugPluginPackage);
            // Every time the plugins in use change, persistence types are registered again for all
            // loaded plugins, not only new ones.
            pluginManager.PluginsInUseChanged += (_, _) =>
            {
                foreach (var plugin in pluginManager.Plugins)
                {
                    PersistenceRegistrationHelper.RegisterAdditionalPersistenceTypes(plugin.Assembly);
                }
            };
            return pluginManager;
        }

        private async Task<(Solution, IEnumerable<Persistence.SolutionReader.DataError>)> LoadSolutionAsync(SolutionPackageInfo solutionPackageInfo, SolutionDependencyManager solutionDependencyManager, PluginManager pluginManager)
        {
            // Plugins are loaded before dependencies are registered, and the reader then gets the
            // plugin manager. None of these steps can be cancelled.
            await pluginManager.ResetAndUsePackagesAsync(solutionPackageInfo.Plugins, progress, CancellationToken.None).ConfigureAwait(false);
            await SolutionDependencyRegistration.ForExistingSolutionAsync(solutionDependencyManager, solutionPackageInfo.Dependencies, progress, CancellationToken.None).ConfigureAwait(false);
            return await new SolutionReader(solutionFilePath, new SecretPersistence(context), pluginManager).LoadAsync(progress, CancellationToken.None).ConfigureAwait(false);
        }

        private void SaveSolutionPackageInfo(SolutionPackageInfo solutionPackageInfo)
        {
            progress?.Report($"Saving solution package info {Path.GetFileName(solutionFilePath)}.");
            new SolutionPackageInfoWriter(solutionFilePath).Save(solutionPackageInfo);
        }

        private void SaveSolution(Solution solution, SolutionDependencyManager solutionDependencyManager, PluginManager pluginManager)
        {
            progress?.Report($"Saving solution {Path.GetFileName(solutionFilePath)}.");
            // The writer receives the solution's directory, whereas the package info writer above
            // receives the file path itself.
            new SolutionWriter(Path.GetDirectoryName(solutionFilePath), new SecretPersistence(context), pluginManager, solutionDependencyManager, context).Save(solution);
        }
    }
}
