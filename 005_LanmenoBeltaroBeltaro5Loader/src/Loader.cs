/*
 * Loads a saved solution, brings its plugin packages up to date and hands back the converted
 * solution. The static LoadSolution drives everything: it copies the file to a temporary folder,
 * prepares the context, component manager and package manager, and loads the copy with the package
 * versions the repository can supply. It then looks for newer versions of each non-built-in
 * plugin. If any are installed, it saves the copy, records the new package versions, rewrites the
 * file through AppDomainRunner in a separate app domain and loads it again. Every file write goes
 * to the temporary copy, and Dispose deletes the copy's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Convert.Common;
using Lanmeno.Beltaro.Convert.Common.Helpers;
using Lanmeno.Beltaro.Domain.Validation;
using Lanmeno.Beltaro.Beltaro5.Loader.Context;
using Lanmeno.Beltaro.Beltaro5.Loader.Extensions;
using Lanmeno.Beltaro.Beltaro5.Loader.Helpers;
using Lanmeno.Beltaro.Beltaro5.Loader.Logging;
using Lanmeno.Beltaro.Packages.API;
using Lanmeno.Beltaro.Packages.API.Server;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Persistence.Model;
using Solution = Lanmeno.Beltaro.Domain.Solution;

namespace Lanmeno.Beltaro.Beltaro5.Loader
{
    /// <summary>
    /// Reads a BELTARO 5 solution file and returns solution objects that correspond to the main data classes of BELTARO 5
    /// </summary>
    internal class Loader : IDisposable
    {
        /// <summary>
        /// Created in InitializeEnvironment; the component manager and the package manager both
        /// take their paths and versions from it, so it must exist before either of them.
        /// </summary>
        private ApplicationContext applicationContext;
        private ComponentManager componentManager;
        /// <summary>
        /// After InitializeEnvironment this points to the temporary copy, not the caller's file, so
        /// the later saves never touch the original.
        /// </summary>
        private string solutionFilePath;
        private PackageManager packageManager;

        /// <summary>
        /// Releases all the resources used by this instance
        /// </summary>
        public void Dispose()
        {
            // The null check lets Dispose run even when InitializeEnvironment threw before the
            // context was created; the directory removed is the temporary folder made by
            // CopySolutionFile.
            applicationContext?.Dispose();
            DirectoryHelpers.Delete(Path.GetDirectoryName(solutionFilePath));
        }

        /// <summary>
        /// Loads a solution from a BELTARO 5 solution file
        /// </summary>
        /// <param name="solutionFilePath">Path of the solution file to load</param>
        /// <param name="packagesPath">The path to the packages library</param>
        public static async Task<Lanmeno.Beltaro.Beltaro5.Data.Solution> LoadSolution(string solutionFilePath, string packagesPath)
        {
            // The using block keeps the component manager alive until Convert finishes, and then
            // deletes the temporary copy.
            using (var loader = new Loader())
            {
                // Must run first: every later step uses the copied path and the managers set up
                // here.
                loader.InitializeEnvironment(solutionFilePath, packagesPath);
                // Load solution to check if we need plugin updates
                var currentSolution = await loader.LoadSolution();
                // Check for updates, and upgrade if available
                currentSolution = await loader.UpgradePlugins(currentSolution, packagesPath);
                // Convert the domain solution to a BELTARO 5 solution
                return currentSolution.Convert(loader.componentManager);
            }
        }

        /// <summary>
        /// The copy is made before anything else so that upgrade saves go to the temporary file.
        /// The context is created before both managers because they read its paths, versions and
        /// update repository setting.
        /// </summary>
        private void InitializeEnvironment(string solutionFilePath, string packagesPath)
        {
            // Copy the solution to a temporary location, in case we need to save new plugin versions
            this.solutionFilePath = CopySolutionFile(solutionFilePath);

            applicationContext = new ApplicationContext();

            Logger.LogVerbose("Initializing component manager");
            componentManager = ComponentManager.Initialize(packagesPath, applicationContext);

            packageManager = new PackageManager(null, null, applicationContext.Data.UserDataPath,
                applicationContext.Info.ApplicationVersion, applicationContext.Info.PluginVersion,
                applicationContext.Info.FrameworkVersion, applicationContext.Settings.PluginUpdateRepository);
        }

        private async Task<Solution> LoadSolution()
        {
            Logger.LogVerbose($"Opening solution file \"{solutionFilePath}\"");

            // The file structure is upgraded before its package list is read, so the list is in
            // the current layout.
            using (var beltaroFile = Factory.Open(solutionFilePath))
            {
                Logger.LogVerbose($"Upgrading solution file structure to the latest version");
                await Factory.UpgradeAsync(beltaroFile, applicationContext);

                Logger.LogVerbose($"Installing plugins");
                // Each stored package id and version string becomes a NuGet identity; a version
                // string NuGetVersion cannot parse throws here.
                var requiredPackages = beltaroFile.Packages.Select(p => new NuGet.Packaging.Core.PackageIdentity(p.Id, new NuGet.Versioning.NuGetVersion(p.Version)));
                var packagesToUse = await GetPackagesToUseAsync(requiredPackages);
                LogAnyPackageUpdates(packagesToUse);

                var packagesToInstall = packagesToUse.Select(x => new NuGet.Packaging.Core.PackageIdentity(x.Package.Id, x.VersionToInstall));
                // Loads the chosen versions, which may differ from those stored in the file,
                // before the store needs to resolve type names through TryGetResolvedTypeName.
                await componentManager.ResetAndUsePackagesAsync(packagesToInstall);

                var store = new Store(beltaroFile)
                {
                    TryResolveType = componentManager.TryGetResolvedTypeName
                };

                try
                {
                    Logger.LogVerbose("Loading solution");
                    // Any per-item data error becomes a single exception thrown by
                    // ThrowLoadingErrors.
                    var (solution, dataErrors) = store.LoadSolution(loadExecutionResults: true);
                    ThrowLoadingErrors(dataErrors);

                    // The name comes from the copy's file name, which CopySolutionFile keeps the
                    // same as the original's.
                    solution.Name = Path.GetFileNameWithoutExtension(solutionFilePath);
                    return solution;
                }
                catch
                {
                    // Unloads the packages just installed so a failed load leaves nothing loaded;
                    // the bare throw keeps the original stack trace.
                    componentManager.Reset();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns normally when there are no errors. Otherwise the message lists one "itemID:
        /// error" entry for each failing item.
        /// </summary>
        private void ThrowLoadingErrors(IEnumerable<(string ItemID, Exception Error)> dataErrors)
        {
            // If we have errors, throw an exception with the list of them
            if (!dataErrors.Any()) return;

            var message = new StringBuilder("Solution loading failed!");
            foreach (var (itemID, error) in dataErrors)
            {
                message.AppendLine($@"{itemID}: {error}");
            }

            throw new Exception(message.ToString());
        }

        private async Task<Solution> UpgradePlugins(Solution currentSolution, string packagesPath)
        {
            Logger.LogVerbose("Checking for plugin updates");

            // Sorting by title gives a fixed order for the updates and their log lines.
            var pluginDescriptors = componentManager.Plugins.Where(p => !p.IsBuiltIn)
                .OrderBy(p => p.Title);
            int updated = 0;

            foreach (var descriptor in pluginDescriptors)
            {
                // Each plugin triggers its own repository query, awaited one after another.
                var availablePackages = await packageManager.GetPackagesAsync(descriptor.Identity.Id);

                NuGet.Versioning.NuGetVersion currentVersion = descriptor.Identity.Version;
                // Picks the highest available version by NuGet ordering; for example, with 2.1.0,
                // 2.3.0 and 2.2.0 available and 2.1.0 installed, 2.3.0 is chosen and the plugin is
                // updated.
                NuGet.Versioning.NuGetVersion latestVersion = availablePackages.Select(p => p.Identity.Version).Max();

                if (latestVersion > currentVersion)
                {
                    Logger.LogVerbose($@"Updating ""{descriptor.Title}"" plugin from version [{currentVersion.Version}] to [{latestVersion.Version}]");

                    await componentManager.UpdatePackageAsync(
                        new NuGet.Packaging.Core.PackageIdentity(descriptor.Identity.Id, latestVersion),
                        null, System.Threading.CancellationToken.None);

                    updated++;
                }
            }

            if (updated > 0)
            {
                Logger.LogVerbose($"{updated} plugin(s) were updated");

                // If updated, save the updated solution (with the new plugin versions) and reload
                SaveSolution(currentSolution);

                // Also persist the updated plugins in the saved solution.
                UpdatePluginsInFile(componentManager.ExternalPluginsInUseWithOutstandingUpdates);

                // Reset the component manager instance and reload the solution inside a new app domain
                componentManager.Reset();
                // Rewrites the file in a separate domain, using the package versions stored in it
                // by the two calls above.
                UpgradeSolution(packagesPath);

                // Loads the rewritten copy again, in this domain, with a fresh package resolution.
                return await LoadSolution();
            }

            Logger.LogVerbose("No plugin updates were found");

            return currentSolution;
        }

        private bool ContainsErrors(ValidationRecords validations)
        {
            bool hasError = false;

            foreach (var validationRecord in validations)
            {
                if (validationRecord.Value is ComplexValidationRecord complexRecord)
                {
                    hasError |= ContainsErrors(complexRecord.Properties);
                }
                else if (validationRecord.Value is SimpleValidationRecord simpleRecord)
                {
                    return simpleRecord.ValidationType == ValidationType.Error;
                }
            }

            return hasError;
        }

        private string CopySolutionFile(string originalSolutionFilePath)
        {
            Logger.LogVerbose("Copying solution file to temporary location");
            // The folder is named after the current tick count, so separate calls normally get
            // separate folders, and Dispose deletes the whole folder.
            var temporaryPath = Path.Combine(Path.GetTempPath(), DateTime.Now.Ticks.ToString());
            var temporarySolutionFilePath = Path.Combine(temporaryPath, Path.GetFileName(originalSolutionFilePath));
            Directory.CreateDirectory(temporaryPath);
            // File.Copy without overwrite throws if a file with that name is already in the
            // folder.
            File.Copy(originalSolutionFilePath, temporarySolutionFilePath);
            return temporarySolutionFilePath;
        }

        private void SaveSolution(Solution solution)
        {
            Logger.LogVerbose($"Saving solution file");
            using (var beltaroFile = Factory.Open(solutionFilePath))
            {
                // A backup is made before the transaction begins. If SaveCompleteSolution throws,
                // CommitTransaction is never reached.
                beltaroFile.BackupOldAndCreateNew();
                beltaroFile.StartTransaction();
                new Store(beltaroFile).SaveCompleteSolution(solution, componentManager, applicationContext);
                beltaroFile.CommitTransaction();
            }
        }

        /// <summary>
        /// Unlike SaveSolution, this makes no backup; it only replaces the package entries inside
        /// one transaction.
        /// </summary>
        private void UpdatePluginsInFile(IEnumerable<NuGet.Packaging.Core.PackageIdentity> externalPluginsInUseWithUpdates)
        {
            Logger.LogVerbose("Updating plugins in solution file");
            using (var beltaroFile = Factory.Open(solutionFilePath))
            {
                beltaroFile.StartTransaction();
                new Store(beltaroFile).UpdatePackages(externalPluginsInUseWithUpdates);
                beltaroFile.CommitTransaction();
            }
        }

        private void UpgradeSolution(string packagesPath)
        {
            Logger.LogVerbose("Reloading solution for plugin updates to take effect");

            using (var helper = new AppDomainHelper())
            {
                // AppDomainRunner derives from MarshalByRefObject, so the instance can be called
                // from this domain through a proxy while its code and loaded plugins stay in the
                // other domain.
                var runner = helper.CreateInstance<AppDomainRunner>(solutionFilePath, packagesPath);
                runner.Upgrade();
            }
        }

        /// <summary>
        /// Chooses a version for each package the solution needs. If the repository has none, the
        /// solution's version is kept. If the solution's exact version is listed, it is kept.
        /// Otherwise the highest listed version is used and marked as updated. Example: the
        /// solution needs 1.2.0 and the repository lists 1.0.0 and 1.3.0, so 1.3.0 is chosen with
        /// updated true; had it listed 1.2.0, that would be kept.
        /// </summary>
        private async Task<IEnumerable<PackageData>> GetPackagesToUseAsync(IEnumerable<NuGet.Packaging.Core.PackageIdentity> packagesFromSolution)
        {
            var packagesToUse = new List<PackageData>();

            foreach (var solutionPackage in packagesFromSolution)
            {
                var packageVersions = await packageManager.GetPackageVersionsAsync(solutionPackage.Id);

                if (!packageVersions.Any())
                {
                    // Fallback to the solution's version if no packages are found in the remote repo
                    packagesToUse.Add(new PackageData(solutionPackage, solutionPackage.Version, updated: false));
                }
                else
                {
                    // A null result means the exact version is absent from the repository.
                    var currentVersion = packageVersions.FirstOrDefault(pv => pv.Equals(solutionPackage.Version));
                    if (currentVersion == null)
                    {
                        var latestAvailableVersion = packageVersions.Max();
                        packagesToUse.Add(new PackageData(solutionPackage, latestAvailableVersion, updated: true));
                    }
                    else
                    {
                        packagesToUse.Add(new PackageData(solutionPackage, currentVersion, updated: false));
                    }
                }
            }

            return packagesToUse;
        }

        private static void LogAnyPackageUpdates(IEnumerable<PackageData> packagesToUse)
        {
            // Logs nothing when every package keeps its version.
            if (packagesToUse.Any(x => x.Updated))
            {
                // Log updated packages
                var message = new StringBuilder();
                // The doubled braces produce a literal "{0}" in the text.
                message.AppendLine($"The following missing plugin updates will be performed:{{0}}");
                foreach (var package in packagesToUse.Where(x => x.Updated).OrderBy(p => p.Package.Id))
                {
                    message.AppendLine($"{package.Package.Id}: {package.Package.Version.Version} -> {package.VersionToInstall.Version}" + "{0}");
                }

                // The literal {0} placeholders are passed to the logger together with the warning
                // suffix constant.
                Logger.LogVerbose(message.ToString(), Constants.Beltaro5LoaderWarningLoggingSuffix);
            }
        }

        /// <summary>
        /// Runs the reload and save inside the other domain with its own context and component
        /// manager, so the newly installed plugin versions are loaded there rather than alongside
        /// the old ones in the calling domain.
        /// </summary>
        private class AppDomainRunner : MarshalByRefObject
        {
            private readonly string solutionFilePath;
            private readonly string packagesPath;

            public AppDomainRunner(string solutionFilePath, string packagesPath)
            {
                this.solutionFilePath = solutionFilePath;
                this.packagesPath = packagesPath;
            }

            /// <summary>
            /// Blocks on the async load because it is called synchronously across the domain
            /// boundary.
            /// </summary>
            public void Upgrade()
            {
                using (var context = new ApplicationContext())
                {
                    var componentManager = CreateComponentManager(context);

                    // Loads with the updated versions stored in the file, then saves the loaded
                    // solution back to the same path.
                    var solution = LoadSolutionAsync(componentManager, context).GetAwaiter().GetResult();

                    SaveSolution(solution, componentManager, context);
                }
            }

            /// <summary>
            /// Unlike the outer loader, this step makes no repository lookup; it installs exactly
            /// the versions the file lists.
            /// </summary>
            private async Task<Solution> LoadSolutionAsync(ComponentManager componentManager, ApplicationContext context)
            {
                using (var beltaroFile = await Factory.OpenAndUpgradeAsync(solutionFilePath, context))
                {
                    var packages = beltaroFile.Packages.Select(p => new NuGet.Packaging.Core.PackageIdentity(p.Id, new NuGet.Versioning.NuGetVersion(p.Version)));
                    await componentManager.ResetAndUsePackagesAsync(packages);

                    var store = new Store(beltaroFile)
                    {
                        TryResolveType = componentManager.TryGetResolvedTypeName
                    };

                    // Data errors are raised here, before the file is rewritten with the loaded
                    // solution.
                    var (solution, dataErrors) = store.LoadSolution(loadExecutionResults: true);
                    if (dataErrors.Any())
                    {
                        // Each "id: error" entry is put on its own line after the header.
                        throw new Exception("Solution loading failed!" + string.Concat(dataErrors.Select(e => Environment.NewLine + $"{e.Item1}: {e.Item2}")));
                    }
                    solution.Name = Path.GetFileNameWithoutExtension(solutionFilePath);

                    return solution;
                }
            }

            /// <summary>
            /// Does the same as the outer SaveSolution, but with this domain's component manager
            /// and context.
            /// </summary>
            private void SaveSolution(Solution solution, ComponentManager componentManager, ApplicationContext context)
            {
                using (var beltaroFile = Factory.Open(solutionFilePath))
                {
                    beltaroFile.BackupOldAndCreateNew();
                    beltaroFile.StartTransaction();
                    new Store(beltaroFile).SaveCompleteSolution(solution, componentManager, context);
                    beltaroFile.CommitTransaction();
                }
            }

            private ComponentManager CreateComponentManager(ApplicationContext context)
            {
                return ComponentManager.Initialize(packagesPath, context);
            }
        }
    }

    /// <summary>
    /// Pairs a package identity from the solution with the version chosen for install. Updated is
    /// true only when the solution's own version was missing from the repository and the highest
    /// listed one was taken instead.
    /// </summary>
    internal class PackageData
    {
        public PackageData(NuGet.Packaging.Core.PackageIdentity packageToInstall, NuGet.Versioning.NuGetVersion versionToInstall, bool updated)
        {
            Package = packageToInstall;
            VersionToInstall = versionToInstall;
            Updated = updated;
        }

        /// <summary>
        /// Keeps the version stored in the solution, which the update log shows as the "from" side.
        /// </summary>
        public NuGet.Packaging.Core.PackageIdentity Package { get; }
        public NuGet.Versioning.NuGetVersion VersionToInstall { get; }
        public bool Updated { get; }
    }
}
