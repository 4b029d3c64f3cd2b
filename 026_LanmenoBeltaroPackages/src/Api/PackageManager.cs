using NuGet;
using System;
using System.Collections.Generic;
using NuGetExtensions = NuGet.PackageRepositoryExtensions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.API.Interfaces;
using Lanmeno.Beltaro.Packages.API.Extensions;
using Lanmeno.Beltaro.Packages.API.Helpers;
using Lanmeno.Beltaro.Plugin.Common;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.Caching;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Packages.API
{
    public class PackageManager
    {
        internal const string PluginCommonPackageID = "Lanmeno.Beltaro.Plugin.Common";
        internal const string PluginUIPackageID = "Lanmeno.Beltaro.Plugin.UI";
        private const string serverPackagesKey = "ServerPackages";

        private PackageSettings settings;
        private NuGet.PackageManager packageManager;
        private IPackageRepository componentRepository;
        private LocalPackageRepository localRepository;
        private List<PackageAction> packageActions;
        private ComponentInfoManager componentInfoManager;
        private object lockObject;
        private MemoryCache cache;
        private bool raiseComponentEvent;
        private Action<string, TraceLevel> loggerCallback;
        private Dictionary<string, ITypeResolver> packageIDTypeResolvers;

        public PackageManager(PackageSettings settings, Action<string, TraceLevel> loggerCallback)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            this.settings = settings;
            
            //Cater for the possibility that the installed version has not been set yet
            if (this.settings.InstalledPluginVersion == null)
                this.settings.InstalledPluginVersion = PluginVersion;

            this.loggerCallback = loggerCallback;
            lockObject = new object();

            // Must run before the NuGet entities are created, so the local repository only ever
            // sees one version per package id. Remove relies on this, because its Single call
            // throws when more than one version of an id is installed.
            CleanupDuplicatePackageVersions();
            InitializeNuGetEntities();
            componentInfoManager = new ComponentInfoManager(localRepository, this.settings, loggerCallback);
            cache = new MemoryCache("PluginManagerCache");
            packageActions = new List<PackageAction>();
            packageIDTypeResolvers = new Dictionary<string, ITypeResolver>();
        }

        /// <summary>
        /// Gets list of ComponentInfo objects for each creator component (plugin). 
        /// </summary>
        public IReadOnlyList<ComponentInfo> AllComponentInfo
        {
            get { return componentInfoManager.AllComponentInfo; }
        }
        
        public string GetPackageRepositoryChecksum()
        {
            string repositoryChecksum;

            return RepositoryData.TryReadDirectoryChecksum(localRepository, out repositoryChecksum) ? repositoryChecksum : null;
        }

        /// <summary>
        /// Install or repair a plugin.
        /// </summary>
        public void Install(IPackage package)
        {
            // An update to remove plus a latest update could not co-exist at the same time.
            // This is to resolve the case where a download was queued to remove a specific version,
            //  while the main update trigger is for the latest release.
            #region Remove conflicting download queue exists
            var conflictWithRemove = packageActions.Any(pa => pa.Id == package.Id &&
                                                              pa.Version != package.Version &&
                                                              pa.Action == ActionTypes.Remove);

            var conflictWithUpdate = packageActions.Any(pa => pa.Id == package.Id &&
                                                              pa.Action == ActionTypes.Update);
            #endregion


            // Install only raises the add and remove events when no remove of another version and
            // no update of the same id is already queued in this instance. Otherwise the pending
            // action already accounts for the change, and a second event would report it twice.
            raiseComponentEvent = !(conflictWithRemove || conflictWithUpdate);

            //Make sure the plugin exists before trying to update it
            if (localRepository.FindPackagesById(package.Id).Any())
            {
                packageManager.UpdatePackage(package, true, false);
            }
            else
            {
                packageManager.InstallPackage(package, false, false);
            }

            // A pending remove of a different version means this install replaces that version, so
            // it is recorded as an update.
            packageActions.Add(PackageAction.Create(package, conflictWithRemove ? ActionTypes.Update : ActionTypes.Install));
        }

        /// <summary>
        /// This overload also discards the saved component data. The overload taking an id and a
        /// version does not.
        /// </summary>
        public void Update(IPackage package)
        {
            componentInfoManager.InvalidateSavedData();
            // Updates never raise the add and remove events, even though NuGet uninstalls and
            // reinstalls the package underneath.
            raiseComponentEvent = false;
            packageManager.UpdatePackage(package, true, false);
            packageActions.Add(PackageAction.Create(package, ActionTypes.Update));
        }

        public void Update(string id, SemanticVersion version)
        {
            raiseComponentEvent = false;
            packageManager.UpdatePackage(id, version, true, false);
            packageActions.Add(PackageAction.Create(id, version, ActionTypes.Update));
        }

        public void Remove(IPackage package)
        {
            // Single throws when the package is not installed locally, or when more than one
            // version of it is installed.
            var localPackage = localRepository.FindPackagesById(package.Id).Single();

            // Removal always raises the remove event for the uninstalled package.
            raiseComponentEvent = true;
            packageManager.UninstallPackage(localPackage, false, true);
            packageActions.Add(PackageAction.Create(localPackage, ActionTypes.Remove));
        }

        /// <summary>
        /// This returns false only when the package is installed and an update for its id has been
        /// recorded since this instance was created. Packages that are not installed count as
        /// current.
        /// </summary>
        public bool LatestVersionLoaded(IPackage package)
        {
            if (!localRepository.FindPackagesById(package.Id).Any())
                return true;

            return !packageActions.Any(pa => pa.Id == package.Id && pa.Action == ActionTypes.Update);
        }

        /// <summary>
        /// This returns true unless some installed package id has a recorded update.
        /// </summary>
        public bool LatestVersionsLoaded()
        {
            var installedComponentPackageIDs = localRepository.GetPackages().Select(p => p.Id);
            return !packageActions.Where(p => p.Action == ActionTypes.Update)
                .Select(p => p.Id)
                .Distinct()
                .Intersect(installedComponentPackageIDs)
                .Any();
        }

        /// <summary>
        /// Tries to get the resolved name of a type defined using the given package's type resolution convention.
        /// </summary>
        /// <param name="packageId">The NuGet package which provides the type.</param>
        /// <param name="typeName">The name of the type to resolve.</param>
        /// <param name="resolvedTypeName">If successful, returns the resolved type name.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool TryGetResolvedTypeName(string packageId, string typeName, out string resolvedTypeName)
        {
            resolvedTypeName = String.Empty;
            if (String.IsNullOrEmpty(packageId))
                return false;
            // A resolver is created once per package id and then reused. A failed lookup adds
            // nothing, so the next call retries the assembly load.
            if (packageIDTypeResolvers.ContainsKey(packageId))
            {
                return packageIDTypeResolvers[packageId].TryGetResolvedTypeName(typeName, out resolvedTypeName);
            }
            else
            {
                var componentInfo = AllComponentInfo.FirstOrDefault(ci => ci.Component.Id == packageId);
                if (componentInfo == null || String.IsNullOrEmpty(componentInfo.TypeResolverTypeName))
                    return false;
                // The component's assembly is loaded into the current domain. The resolver type
                // needs a public parameterless constructor, and the cast throws if that type does
                // not implement ITypeResolver.
                var package = Assembly.LoadFrom(componentInfo.FileName);
                var type = package.GetType(componentInfo.TypeResolverTypeName, false, false);
                if (type == null)
                    return false;
                packageIDTypeResolvers.Add(packageId, (ITypeResolver)Activator.CreateInstance(type));
                return packageIDTypeResolvers[packageId].TryGetResolvedTypeName(typeName, out resolvedTypeName);
            }
        }

        /// <summary>
        /// Gets a list of locally installed component packages. 
        /// </summary>
        /// <param name="includeValid">Specifies if valid packages should be included in the list.</param>
        /// <param name="includeInvalid">Specifies if invalid packages should be included in the list.</param>
        /// <param name="searchTerm">Filters the results by searchTerm.</param>
        /// <returns>A list of all locally installed component packages that match the provided conditions.</returns>
        public IEnumerable<IPackage> GetLocalPackages(bool includeValid = true, bool includeInvalid = true, string searchTerm = null)
        {
            // The join drops local packages that have no component info, and the additional
            // component package is always excluded. If both include flags are false, the result is
            // empty.
            lock (lockObject)
            {
                var packages = from localPackage in localRepository.GetPackages()
                               join componentPackage in componentInfoManager.AllComponentInfo on localPackage.Id equals componentPackage.Component.Id
                               where localPackage.Id != componentInfoManager.AdditionalComponentPackageID
                               && ((includeValid && componentPackage.IsValid) || (includeInvalid && !componentPackage.IsValid))
                               select localPackage;

                return FilterPackages(packages, searchTerm);
            }
        }

        /// <summary>
        /// Gets a list of all component packages available on the remote repository for the installed plugin version. 
        /// </summary>
        /// <param name="searchTerm">Filters the results by searchTerm.</param>
        /// <returns>A list of all remotely available component packages that match the provided conditions.</returns>
        public IEnumerable<IPackage> GetServerPackages(string searchTerm = null)
        {
            return FilterPackages(GetServerPackagesFromCache(CreateVersionSpec(settings.InstalledPluginVersion), CancellationToken.None), searchTerm);
        }

        /// <summary>
        /// Gets an object containing a summary of any updates to locally installed packages that are to be found on the remote repository. 
        /// </summary>
        /// <param name="pluginVersion">The plugin version to filter results by.</param>
        /// <param name="ignoreCompatibleUpdates">Specifies whether compatible updates should be ignored in the summary.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the task for finding updates.</param>
        /// <returns>An object containing a summary of component updates.</returns>
        public async Task<IComponentUpdateSummary> GetComponentUpdateSummaryAsync(SemanticVersion pluginVersion, bool checkForUpdates, bool ignoreCompatibleUpdates, CancellationToken cancellationToken)
        {
            return await GetComponentUpdateSummaryAsync(CreateVersionSpec(pluginVersion), checkForUpdates, ignoreCompatibleUpdates, cancellationToken);
        }

        /// <summary>
        /// Gets an object containing a summary of any updates to locally installed packages that are to be found on the remote repository. 
        /// </summary>
        /// <param name="ignoreCompatibleUpdates">Specifies whether compatible updates should be ignored in the summary.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the task for finding updates.</param>
        /// <returns>An object containing a summary of component updates.</returns>
        public async Task<IComponentUpdateSummary> GetComponentUpdateSummaryAsync(bool checkForUpdates, bool ignoreCompatibleUpdates, CancellationToken cancellationToken)
        {
            return await GetComponentUpdateSummaryAsync(settings.InstalledPluginVersion, checkForUpdates, ignoreCompatibleUpdates, cancellationToken);
        }

        /// <summary>
        /// Event that gets raised when a component is added. 
        /// </summary>
        public event OnComponentAdd ComponentAdd;
        public delegate void OnComponentAdd(ComponentInfo componentInfo);

        /// <summary>
        /// Event that gets raised when a component is removed.
        /// </summary>
        public event OnComponentRemove ComponentRemove;
        public delegate void OnComponentRemove(ComponentInfo componentInfo);

        private static SemanticVersion PluginVersion
        {
            get
            {
                // The assembly version of the common plugin library is the default used when no
                // PluginVersion setting is configured.
                return new SemanticVersion(ConfigurationHelpers.GetConfigValue<string>(typeof(FunctionProvider).Assembly.GetName().Version.ToString(), "PluginVersion"));
            }
        }

        private void InitializeNuGetEntities()
        {
            localRepository = new LocalPackageRepository(settings.PackageInstallPath);
            // The component feed is queried on its own for server packages. Installs and updates
            // resolve packages through all three feeds.
            componentRepository = PackageRepositoryFactory.Default.CreateRepository(Settings.Instance.PluginUpdateRepository);
            packageManager = new NuGet.PackageManager(
                new AggregateRepository(new[]
                {
                    componentRepository,
                    PackageRepositoryFactory.Default.CreateRepository(WebResources.NuGetURL),
                    PackageRepositoryFactory.Default.CreateRepository(WebResources.PluginReleaseURL)
                }),
                new DefaultPackagePathResolver(settings.PackageInstallPath),
                new PhysicalFileSystem(settings.PackageInstallPath),
                localRepository);
            packageManager.PackageInstalled += new EventHandler<PackageOperationEventArgs>(packageManager_PackageInstalled);
            packageManager.PackageUninstalled += new EventHandler<PackageOperationEventArgs>(packageManager_PackageUninstalled);
        }

        /// <summary>
        /// raiseComponentEvent is a single shared flag that the most recent Install, Update or
        /// Remove call leaves behind. These handlers read whatever value was set last.
        /// </summary>
        private void packageManager_PackageInstalled(object sender, PackageOperationEventArgs e)
        {
            if (!raiseComponentEvent)
                return;
            var component = componentInfoManager.AddComponentInfo(e.Package);
            if (component != null && ComponentAdd != null)
                ComponentAdd(component);
        }

        private void packageManager_PackageUninstalled(object sender, PackageOperationEventArgs e)
        {
            if (!raiseComponentEvent)
                return;
            var component = componentInfoManager.RemoveComponentInfo(e.Package);
            if (component != null && ComponentRemove != null)
                ComponentRemove(component);
        }

        /// <summary>
        /// Deletes every package folder that shares a name with another folder apart from its
        /// trailing dotted version, keeping only the highest version. For example "Foo.Bar.1.2.0"
        /// and "Foo.Bar.1.10.0" both become "Foo.Bar", and only the 1.10.0 folder survives. Folders
        /// whose name has no other versioned copy are never touched.
        /// </summary>
        private void CleanupDuplicatePackageVersions()
        {
            var installPath = settings.PackageInstallPath;

            if (!Directory.Exists(installPath)) return;

            var versionRegex = new Regex(@"[0-9]+(?:\.[0-9]+)+$", RegexOptions.IgnoreCase);

            /* 
             * For every folder in the packages directory,
             * create an object that holds the full directory path and a name without a version number at the end.
             */
            foreach (var duplicatePath in from directory in Directory.GetDirectories(installPath)
                         select new
                         {
                             directory
                             , nameWithoutVersion = versionRegex.Replace(directory, string.Empty).TrimEnd('.')
                         }

                         /* 
                          * Then group all directories by their name without version so that we know all
                          * directories that are duplicates of a package. e.g. "Lanmeno.Beltaro.Plugin.Database" without ending version numbers.
                          * This should always return at least one directory for every package in the install path.
                          */
                         into duplicateNamesGroup
                         group duplicateNamesGroup.directory by duplicateNamesGroup.nameWithoutVersion
                         into duplicates

                         /* 
                          * Remove any instances where there hasn't been any duplicates of the same package.
                          */
                         where duplicates.Count() > 1

                         /* Another object with Max of the duplicate directory groups version number included in it. */
                         select new
                         {
                             duplicateNamesGroup = duplicates

                             /* 
                              * Use a regex to match and extract the latest semantic version from the last part of
                              * the package directory name.
                              */
                             , maxVersion = duplicates.Max(g => new SemanticVersion(versionRegex.Match(g).Value))
                         }

                         /* Use another select to just choose the path from every group matching the seek criteria... */
                         into duplicatePathsGroup

                         /* ...That is - only the directory names that are not of the latest package version. */
                         from path in duplicatePathsGroup.duplicateNamesGroup
                         where new SemanticVersion(versionRegex.Match(path).Value) != duplicatePathsGroup.maxVersion
                         select path)
            {
                Directory.Delete(duplicatePath, true);
            }
        }

        private async Task<IComponentUpdateSummary> GetComponentUpdateSummaryAsync(IVersionSpec pluginVersionSpec, bool checkForUpdates, bool ignoreCompatibleUpdates, CancellationToken cancellationToken)
        {
            return await Task.Factory.StartNew(() =>
            {
                // This runs on a dedicated long-running thread because the feed query and the scan
                // can block. A token that is already cancelled prevents the task from starting at
                // all.
                var localPackages = GetLocalPackages();
                IList<IPackage> serverPackages;

                if (!checkForUpdates)
                    serverPackages = Enumerable.Empty<IPackage>().ToList();
                else
                    serverPackages = GetServerPackagesFromCache(pluginVersionSpec, cancellationToken);

                var incompatiblePackages = new List<IComponentUpdateInfo>();
                var availableUpdates = new List<IComponentUpdateInfo>();
                var missingUpdates = new List<string>();

                foreach (var localPackage in localPackages)
                {
                    var packageIsIncompatible = PackageIsIncompatible(localPackage, pluginVersionSpec);

                    if (packageIsIncompatible)
                        incompatiblePackages.Add(ComponentUpdateInfo.Create(localPackage));

                    if (checkForUpdates)
                    {
                        // SingleOrDefault cannot find two matches here, because the cached server
                        // list holds one package per id.
                        var matchingServerPackage = serverPackages.SingleOrDefault(p => p.Id == localPackage.Id);
                        var availableUpdate = PackageHasUpdate(localPackage, matchingServerPackage);

                        if (availableUpdate)
                        {
                            // Updates for incompatible packages are always listed. Updates for
                            // compatible packages are listed only when ignoreCompatibleUpdates is
                            // false.
                            if (packageIsIncompatible || (!packageIsIncompatible && !ignoreCompatibleUpdates))
                                availableUpdates.Add(ComponentUpdateInfo.Create(matchingServerPackage));
                        }
                        else if (packageIsIncompatible)
                        {
                            // An incompatible package with no newer server version is reported as
                            // missing an update, by its title or, if the title is empty, by its
                            // id.
                            missingUpdates.Add(String.IsNullOrEmpty(localPackage.Title) ? localPackage.Id : localPackage.Title);
                        }
                    }
                }

                return (IComponentUpdateSummary)new ComponentUpdateSummary()
                {
                    IncompatiblePackages = incompatiblePackages.ToArray(),
                    AvailableUpdates = availableUpdates.ToArray(),
                    MissingUpdates = missingUpdates.ToArray()
                };
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        /// <summary>
        /// The cache holds every valid server package for all plugin versions for one hour under a
        /// single key. Each call then filters by the given spec, so one feed query serves any
        /// plugin version. The lock keeps concurrent callers from querying the feed twice or
        /// reading a half-built list.
        /// </summary>
        private IList<IPackage> GetServerPackagesFromCache(IVersionSpec pluginVersionSpec, CancellationToken cancellationToken)
        {
            lock (lockObject)
            {
                if (!cache.Contains(serverPackagesKey))
                {
                    var allPackages = Enumerable.Empty<IPackage>();

                    // A feed failure is logged rather than thrown. The resulting empty list is
                    // still cached, so no server packages are reported until the entry expires.
                    try
                    {
                        allPackages = componentRepository.GetPackages();
                    }
                    catch (Exception ex)
                    {
                        if (loggerCallback != null)
                            loggerCallback(ex.ToString(), TraceLevel.Error);
                    }
                    
                    var validServerPackages = new List<ServerPackageInfo>();

                    foreach (var serverPackage in allPackages)
                    {
                        // Cancelling throws before cache.Add, so a partially built list is never
                        // cached.
                        cancellationToken.ThrowIfCancellationRequested();

                        SemanticVersion packagePluginVersion;

                        if (IsValidServerPackage(serverPackage, out packagePluginVersion))
                            validServerPackages.Add(new ServerPackageInfo() { Package = serverPackage, PluginVersion = packagePluginVersion });
                    }

                    cache.Add(serverPackagesKey, validServerPackages, DateTimeOffset.Now.AddHours(1));
                }

                // Of the packages whose plugin version fits the spec, only the highest version per
                // id is returned. This lets callers look up a server package by id and get at most
                // one match.
                return (from serverPackages in (IList<ServerPackageInfo>)cache.Get(serverPackagesKey)
                        where SupportsVersion(pluginVersionSpec, serverPackages.PluginVersion)
                        select serverPackages.Package)
                       .GroupBy(allowedPackage => allowedPackage.Id)
                       .Select(packageGroup => new { packageGroup, maxVersion = packageGroup.Max(pg => pg.Version) })
                       .Select(c => c.packageGroup.Where(pg => pg.Version == c.maxVersion).First())
                       .ToList();
            }
        }

        /// <summary>
        /// A server package is valid only if it is a Beltaro package other than the additional
        /// component package and it declares a plugin dependency.
        /// </summary>
        private bool IsValidServerPackage(IPackage serverPackage, out SemanticVersion packagePluginVersion)
        {
            packagePluginVersion = null;

            if (serverPackage.Id == componentInfoManager.AdditionalComponentPackageID)
                return false;

            if (!serverPackage.IsBeltaroPackage())
                return false;

            try
            {
                packagePluginVersion = GetPluginVersion(serverPackage);
            }
            catch (Exception ex)
            {
                if (loggerCallback != null)
                    loggerCallback(ex.ToString(), TraceLevel.Warning);
                return false;
            }
            if (packagePluginVersion == null)
                return false;

            return true;
        }

        private static IVersionSpec CreateVersionSpec(SemanticVersion maxVersion)
        {
            // Accept any version within the same major version, up to the given minor version
            return new VersionSpec()
            {
                MinVersion = new SemanticVersion(maxVersion.Version.Major, 0, 0, 0),
                IsMinInclusive = true,
                MaxVersion = new SemanticVersion(maxVersion.Version.Major, maxVersion.Version.Minor, int.MaxValue, 0),
                IsMaxInclusive = true
            };
        }

        [Serializable]
        private class ComponentUpdateSummary : IComponentUpdateSummary
        {
            public IComponentUpdateInfo[] IncompatiblePackages { get; set; }
            public IComponentUpdateInfo[] AvailableUpdates { get; set; }
            public string[] MissingUpdates { get; set; }
        }

        [Serializable]
        private class ComponentUpdateInfo : IComponentUpdateInfo, IVersionUpdateInfo
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public SemanticVersion Version { get; set; }
            public SemanticVersion PluginVersion { get; set; }

            /// <summary>
            /// Title falls back to Id, so the summary always has a display name. PluginVersion is
            /// computed again here and can throw for the same reasons as GetPluginVersion.
            /// </summary>
            public static ComponentUpdateInfo Create(IPackage package)
            {
                return new ComponentUpdateInfo()
                {
                    Id = package.Id,
                    Title = !String.IsNullOrEmpty(package.Title) ? package.Title : package.Id,
                    Version = package.Version,
                    PluginVersion = GetPluginVersion(package)
                };
            }
        }

        private enum ActionTypes
        {
            Install,
            Update,
            Remove
        }

        private class PackageAction
        {
            private PackageAction() { }
            public string Id { get; private set; }
            public SemanticVersion Version { get; private set; }
            public ActionTypes Action { get; set; }

            public static PackageAction Create(IPackage package, ActionTypes action)
            {
                return Create(package.Id, package.Version, action);
            }

            public static PackageAction Create(string id, SemanticVersion version, ActionTypes action)
            {
                return new PackageAction()
                {
                    Id = id,
                    Version = version,
                    Action = action
                };
            }
        }

        private class ServerPackageInfo
        {
            public IPackage Package { get; set; }
            public SemanticVersion PluginVersion { get; set; }
        }

        /// <summary>
        /// A missing server package means no update. Only a strictly higher server version counts
        /// as an update.
        /// </summary>
        private static bool PackageHasUpdate(IPackage localPackage, IPackage serverPackage)
        {
            return localPackage != null && serverPackage != null &&
                localPackage.Version < serverPackage.Version;
        }

        /// <summary>
        /// A package with no plugin dependency gets a null plugin version, which is checked against
        /// the spec like any other value.
        /// </summary>
        private static bool PackageIsIncompatible(IPackage localPackage, IVersionSpec pluginVersionspec)
        {
            SemanticVersion localPackagePluginVersion = GetPluginVersion(localPackage);
            return !SupportsVersion(pluginVersionspec, localPackagePluginVersion);
        }

        private static bool SupportsVersion(IVersionSpec versionSpec, SemanticVersion version)
        {
            return versionSpec.Satisfies(version);
        }

        /// <summary>
        /// A package's plugin version is the minimum version of its dependency on the common plugin
        /// package, or on the UI plugin package when there is no common dependency. This method
        /// returns null when neither dependency exists.
        /// </summary>
        private static SemanticVersion GetPluginVersion(IPackage package)
        {
            // Get the common plug-in dependency
            var pluginCommonDependency = package.FindDependency(PluginCommonPackageID, LocalResources.FrameworkVersion);
            if (pluginCommonDependency == null)
            {
                pluginCommonDependency = package.FindDependency(PluginUIPackageID, LocalResources.FrameworkVersion);

                if (pluginCommonDependency == null)
                    return null;
            }

            // Get the dependency's version spec.
            IVersionSpec versionSpec = pluginCommonDependency.VersionSpec;
            // An open-ended range with a minimum is required. A dependency without a minimum, or
            // with a maximum, throws instead of returning null, and that exception propagates
            // through the callers, such as the update summary. The server package scan skips such packages.
            if (versionSpec.MinVersion == null)
                throw new NotSupportedException("Plugin dependency must have a minimum version.");
            if (versionSpec.MaxVersion != null)
                throw new Exception("Plugin dependency cannot have a maximum version.");
            // Return the minimum version in the spec.
            return versionSpec.MinVersion;
        }

        private static IEnumerable<IPackage> FilterPackages(IEnumerable<IPackage> packages, string searchTerm)
        {
            // A null or empty term returns the input unchanged. Otherwise matching is
            // case-insensitive on the trimmed term, across id, title, description and Beltaro tags,
            // and null fields count as empty.
            if (String.IsNullOrEmpty(searchTerm))
                return packages;

            var lowerSearchTerm = searchTerm.ToLower().Trim();

            var filteredPackages = from p in packages
                                   where (p.Id ?? string.Empty).ToLower().Contains(lowerSearchTerm) ||
                                   (p.Title ?? string.Empty).ToLower().Contains(lowerSearchTerm) ||
                                   (p.Description ?? string.Empty).ToLower().Contains(lowerSearchTerm) ||
                                   p.GetBeltaroPackageTags().ToLower().Contains(lowerSearchTerm)
                                   select p;

            return filteredPackages;
        }
    }
}
