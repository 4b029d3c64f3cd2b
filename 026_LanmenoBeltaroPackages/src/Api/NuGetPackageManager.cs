using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using NuGet;
using NuGet.Resources;

namespace Lanmeno.Beltaro.Packages.API
{
    /// <summary>
    /// Our own version of the NuGet PackageManager, that adds versions of some of its methods to correct incorrect behaviour.
    /// </summary>
    class NuGetPackageManager : PackageManager
    {
        public NuGetPackageManager(IPackageRepository sourceRepository, IPackagePathResolver pathResolver, IFileSystem fileSystem, IPackageRepository localRepository)
            : base(sourceRepository, pathResolver, fileSystem, localRepository)
        {
        }

        /// <summary>
        /// Resolves and executes the installation of the specified package. This version of the method, requiring a
        /// framework to be specified, is more appropriate for plugins being installed from Beltaro Packages. Unlike the
        /// NuGet PackageManager method of the same name, this version does not consider all versions of NuGet.Framework
        /// as causing a conflict.
        /// </summary>
        /// <param name="package">The instance of <see cref="T:NuGet.IPackage"/> to install.</param>
        /// <param name="ignoreDependencies">True if dependency resolution should be skipped.</param>
        /// <param name="allowPrereleaseVersions">True if prerelease versions should be considered, even if the package
        /// does not otherwise specify that it should be.</param>
        /// <param name="targetFramework">The target framework to install the package for.</param>
        public void InstallPackage(
            IPackage package,
            bool ignoreDependencies,
            bool allowPrereleaseVersions,
            FrameworkName targetFramework)
        {
            // Passes false for the final flag of the base overload, and the framework is forwarded
            // rather than left for the base class to infer.
            InstallPackage(package, targetFramework, ignoreDependencies, allowPrereleaseVersions, false);
        }

        /// <summary>
        /// Updates the specified package using the <see cref="P:NuGet.PackageManager.SourceRepository"/> to find other versions.
        /// </summary>
        /// <param name="packageId">The id of the package to update.</param>
        /// <param name="version">The version to update to.</param>
        /// <param name="updateDependencies">True to update dependencies, otherwise false.</param>
        /// <param name="allowPrereleaseVersions">True to allow prelease versions, otherwise false.</param>
        /// <param name="targetFramework">The target framework to update the package to.</param>
        public void UpdatePackage(
            string packageId,
            SemanticVersion version,
            bool updateDependencies,
            bool allowPrereleaseVersions,
            FrameworkName targetFramework)
        {
            // A null version lets the source pick which package to use; prerelease packages are
            // only candidates when allowPrereleaseVersions is true.
            IPackage package = SourceRepository.FindPackage(packageId, version, allowPrereleaseVersions, false);
            // A missing package is logged as no update available rather than thrown, so updating
            // an unknown id does nothing.
            if (package == null)
            {
                Logger.Log(MessageLevel.Info, NuGetResources.Log_NoUpdatesAvailable, packageId);
                return;
            }
            UpdatePackage(package, updateDependencies, allowPrereleaseVersions, targetFramework);
        }

        /// <summary>
        /// Updates a package within the repository managed by this manager.
        /// </summary>
        /// <param name="newPackage">The instance of <see cref="T:NuGet.IPackage"/> to update.</param>
        /// <param name="updateDependencies">True to update dependencies, otherwise False.</param>
        /// <param name="allowPrereleaseVersions">True to allow prelease versions, otherwise False.</param>
        /// <param name="targetFramework">The target framework to update the package to.</param>
        public void UpdatePackage(
            IPackage newPackage,
            bool updateDependencies,
            bool allowPrereleaseVersions,
            FrameworkName targetFramework)
        {
            // Both the dependents walker and the update walker receive the same target framework,
            // so dependents and replacements are resolved against one framework.
            var updateWalker = new UpdateWalker(
                LocalRepository,
                SourceRepository,
                new DependentsWalker(LocalRepository, targetFramework),
                NullConstraintProvider.Instance,
                targetFramework,
                Logger,
                updateDependencies,
                allowPrereleaseVersions);

            // Unlike installation, this does not go through the base update path; the walker's
            // plan is run directly by the private Execute below.
            Execute(newPackage, updateWalker);
        }

        /// <summary>
        /// Executes a resolved plan
        /// </summary>
        private void Execute(IPackage package, IPackageOperationResolver resolver)
        {
            // The operations are enumerated twice, once by Any and once by the loop, so a lazily
            // built sequence is resolved twice.
            IEnumerable<PackageOperation> operations = resolver.ResolveOperations(package);
            if (operations.Any())
            {
                foreach (PackageOperation operation in operations)
                {
                    // Operations run in the order the resolver returns them; a failure partway
                    // through leaves the earlier operations applied.
                    Execute(operation);
                }
            }
            else if (LocalRepository.Exists(package))
            {
                // An empty plan for a package already in the local repository is only logged; an
                // empty plan for any other package logs nothing.
                Logger.Log(MessageLevel.Info, NuGetResources.Log_PackageAlreadyInstalled, package.GetFullName());
            }
        }
    }
}
