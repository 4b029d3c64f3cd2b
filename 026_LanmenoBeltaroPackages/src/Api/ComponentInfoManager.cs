/*
 * Keeps the in-memory ComponentInfo list for a local package repository, keeps the cached copy on
 * disk in step, and reports resolve-path changes through the settings callbacks. The constructor
 * uses the cached list when RepositoryData accepts it and retries invalid entries; otherwise it
 * scans the repository and saves the result. It then merges in a component from the additional
 * component directory, which turns persisting off. Add and remove take the resolve paths before
 * and after each change and pass only the difference to AddResolvePaths or RemoveResolvePaths.
 */
using NuGet;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Packages.API.Helpers;

namespace Lanmeno.Beltaro.Packages.API
{
    class ComponentInfoManager
    {
        private LocalPackageRepository repository;
        private List<ComponentInfo> allComponentInfo;
        private PackageSettings settings;
        /// <summary>
        /// When false, Add and Remove change only the in-memory list. It is cleared once an
        /// additional component is merged, so that component never reaches the cache, and by
        /// InvalidateSavedData; nothing sets it back.
        /// </summary>
        private bool allowPersist;
        private System.Action<string, System.Diagnostics.TraceLevel> loggerCallback;

        public ComponentInfoManager(LocalPackageRepository repository, PackageSettings settings, System.Action<string, System.Diagnostics.TraceLevel> loggerCallback)
        {
            this.repository = repository;
            this.settings = settings;
            this.loggerCallback = loggerCallback;
            allowPersist = true;
            // Load fails when there is no readable cache, the plugin version differs, or the
            // subdirectory checksum differs.
            if (RepositoryData.Load(this.repository, settings.InstalledPluginVersion, out var repositoryComponents))
            {
                allComponentInfo = new List<ComponentInfo>(repositoryComponents);
                // A cached list can still hold entries that failed to load earlier, so those get
                // one more attempt.
                RequeryFailedPackages();
            }
            else
            {
                allComponentInfo = new List<ComponentInfo>(ComponentInfoHelpers.GetComponentInfo(repository, this.settings.InstalledPluginVersion, this.loggerCallback));
                RepositoryData.Save(this.repository, settings.InstalledPluginVersion, allComponentInfo);
            }

            if (ComponentInfoHelpers.GetComponentInfo(this.settings.AdditionalComponentDirectory, this.loggerCallback, out var additionalComponentInfo))
            {
                allowPersist = false;
                AddToExistingComponents(allComponentInfo, additionalComponentInfo);
            }
            // Here the full set of paths is passed; later calls pass only differences.
            this.settings.AddResolvePaths?.Invoke(GetResolvePaths());
        }

        public IReadOnlyList<ComponentInfo> AllComponentInfo { get { return allComponentInfo; } }

        public string AdditionalComponentPackageID { get; private set; }

        public ComponentInfo AddComponentInfo(IPackage componentPackage)
        {
            // Removing first means a package with an existing Id is replaced, not duplicated, and
            // the removal's own callback fires before the add's.
            RemoveComponentInfo(componentPackage);
            if (ComponentInfoHelpers.GetComponentInfo(repository, componentPackage, settings.InstalledPluginVersion, loggerCallback, out var componentInfo))
            {
                // Example: old paths {a, b}, new paths {a, b, c}, so only c is reported.
                var oldResolvePaths = GetResolvePaths();
                allComponentInfo.Add(componentInfo);
                if (allowPersist)
                    RepositoryData.Save(repository, settings.InstalledPluginVersion, allComponentInfo);
                var newResolvePaths = GetResolvePaths();
                settings.AddResolvePaths?.Invoke(newResolvePaths.Except(oldResolvePaths).ToArray());

                return componentInfo;
            }

            // If loading fails, the entry removed above stays removed.
            return null;
        }

        public ComponentInfo RemoveComponentInfo(IPackage componentPackage)
        {
            // Matching is by Id only, ignoring version; the first match wins.
            var componentInfo = allComponentInfo.FirstOrDefault(c => c.Component.Id == componentPackage.Id);
            if (componentInfo != null)
            {
                var oldResolvePaths = GetResolvePaths();
                allComponentInfo.Remove(componentInfo);

                if (allowPersist)
                    RepositoryData.Save(repository, settings.InstalledPluginVersion, allComponentInfo);
                var newResolvePaths = GetResolvePaths();
                // A path that another valid component still yields is not reported as removed.
                settings.RemoveResolvePaths?.Invoke(oldResolvePaths.Except(newResolvePaths).ToArray());
            }

            return componentInfo;
        }

        public void InvalidateSavedData()
        {
            RepositoryData.Clear(repository);
            allowPersist = false;
        }

        private void RequeryFailedPackages()
        {
            bool anyChanges = false;

            for (int i = 0; i < allComponentInfo.Count; i++)
            {
                var componentInfo = allComponentInfo[i];
                if (!componentInfo.IsValid)
                {
                    // The entry is replaced only if the exact id and version are found and the
                    // fresh result is valid; otherwise the old entry is kept.
                    var componentPackage = repository.FindPackage(componentInfo.Component.Id, componentInfo.Component.Version);
                    if (componentPackage != null &&
                            ComponentInfoHelpers.GetComponentInfo(repository, componentPackage, settings.InstalledPluginVersion, loggerCallback, out var newComponentInfo) &&
                            newComponentInfo.IsValid)
                    {
                        allComponentInfo[i] = newComponentInfo;
                        anyChanges = true;
                    }
                }
            }

            // The cache is rewritten only if at least one entry was replaced.
            if (anyChanges)
                RepositoryData.Save(repository, settings.InstalledPluginVersion, allComponentInfo);
        }

        private string[] GetResolvePaths()
        {
            var validComponentInfo = allComponentInfo.Where(ci => ci.IsValid);
            var componentResolvePaths = validComponentInfo.SelectMany(c => c.Component.ResolvePaths);
            // For each dependency Id only the highest version across all valid components counts,
            // and First picks one entry if several share it. Example: A needs X 1.0 and B needs X
            // 2.0, so only X 2.0's paths appear; the components' own paths follow, duplicates
            // removed.
            return (from componentInfo in validComponentInfo
                    from dependency in componentInfo.Dependencies
                    group dependency by dependency.Id into dependencyGroup
                    let maxVersion = dependencyGroup.Max(dg => dg.Version)
                    select dependencyGroup.First(dg => dg.Version == maxVersion) into dependency
                    from p in dependency.ResolvePaths
                    select p)
                .Concat(componentResolvePaths)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// A repository entry whose file name, without directory and compared case-insensitively,
        /// matches the additional component is replaced. The additional component takes over that
        /// entry's id, title and version but keeps its own resolve paths, and
        /// AdditionalComponentPackageID becomes the adopted id, or its own id when nothing matches.
        /// </summary>
        private void AddToExistingComponents(IList<ComponentInfo> repositoryComponents, ComponentInfo additionalComponentInfo)
        {
            AdditionalComponentPackageID = additionalComponentInfo.Component.Id;

            var componentVersion = repositoryComponents.FirstOrDefault(c => System.IO.Path.GetFileName(c.FileName).Equals(System.IO.Path.GetFileName(additionalComponentInfo.FileName), System.StringComparison.InvariantCultureIgnoreCase));
            if (componentVersion != null)
            {
                additionalComponentInfo.Component.Update(componentVersion.Component.Id, componentVersion.Component.Title, componentVersion.Component.Version, additionalComponentInfo.Component.ResolvePaths);
                AdditionalComponentPackageID = componentVersion.Component.Id;
                repositoryComponents.Remove(componentVersion);
            }
            // Appended whether or not a match was found.
            repositoryComponents.Add(additionalComponentInfo);
        }
    }
}
