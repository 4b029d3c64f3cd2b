using NuGet.Packaging.Core;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.Api.Client;

namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    /// <summary>
    /// Base class for package managers.
    /// </summary>
    public abstract class PackageManager<BeltaroPackageManagerType, PackageType>
        where BeltaroPackageManagerType : BeltaroPackageManager<PackageType>
        where PackageType : BeltaroPackage
    {
        /// <summary>
        /// Holds at most one staged version per package ID, since staging replaces an older one
        /// with the same ID.
        /// </summary>
        readonly HashSet<PackageIdentity> stagedPackages = new HashSet<PackageIdentity>();

        /// <summary>
        /// Gets the packages used in the application.
        /// </summary>
        /// <remarks>Must include all installed packages.</remarks>
        public abstract IEnumerable<BeltaroPackage> PackagesInUse { get; }

        /// <summary>
        /// Gets the instance of <typeparamref name="BeltaroPackageManagerType"/> that this class makes operations on.
        /// </summary>
        protected abstract BeltaroPackageManagerType BeltaroPackageManager { get; }

        /// <summary>
        /// Gets the packages installed on the server.
        /// </summary>
        protected abstract IEnumerable<PackageType> InstalledPackages { get; }

        /// <summary>
        /// Gets all package references, including those packages to be added.
        /// </summary>
        public IEnumerable<PackageIdentity> PackagesIncludingStaged
        {
            // Installed packages with a staged replacement, matched by ID ignoring case, are left
            // out so each ID appears once.
            get { return InstalledPackages.Select(p => p.Identity).Where(pi => !stagedPackages.Any(stagedPackage => stagedPackage.Id.Equals(pi.Id, StringComparison.InvariantCultureIgnoreCase))).Concat(stagedPackages); }
        }

        /// <summary>
        /// Determines if the package manager has staged packages.
        /// </summary>
        public bool HasStagedPackages => stagedPackages.Any();

        /// <summary>
        /// Event is raised whenever the collection of staged packages changes.
        /// </summary>
        public event EventHandler StagedPackagesChanged;

        /// <summary>
        /// Resets the <see cref="PackageManager{BeltaroPackageManagerType, PackageType}"/> to its base state, which there are no staged packages.
        /// </summary>
        public virtual void Reset()
        {
            stagedPackages.Clear();
            StagedPackagesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stages a new package to be installed.
        /// </summary>
        /// <param name="package">The package to stage.</param>
        /// <exception cref="System.NotSupportedException">
        /// Thrown if a package to be staged has the same ID as an installed package but with a lower <see cref="PackageIdentity.Version"/>.
        /// </exception>
        /// <exception cref="System.Exception">
        /// Thrown if a package to be staged has the same ID and the same <see cref="PackageIdentity.Version"/>.
        /// </exception>
        /// <remarks>
        /// Staging a package will update another staged package with the same ID to a more recent version.
        /// </remarks>
        public async Task StagePackageAsync(PackageIdentity package, IProgress<string> progress, CancellationToken cancellationToken)
        {
            // IDs are compared ignoring case, matching the installed-package lookup below.
            var stagedPackage = stagedPackages.FirstOrDefault(p => p.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase));

            if (stagedPackage != null)
            {
                // Staging an equal or older version than the one already staged does nothing and
                // raises no event.
                if (stagedPackage.Version >= package.Version)
                {
                    return;
                }
                // The older staged version stays staged until the restore below succeeds.
            }

            var installedPackage = InstalledPackages.FirstOrDefault(p => p.Identity.Id.Equals(package.Id, StringComparison.InvariantCultureIgnoreCase));
            if (installedPackage != null)
            {
                // Only strictly newer versions than the installed one pass; older throws and equal
                // throws as already current.
                if (installedPackage.Identity.Version > package.Version)
                {
                    throw new NotSupportedException("Package downgrading is not supported.");
                }
                if (installedPackage.Identity.Version == package.Version)
                {
                    throw new Exception("Package " + package.Id + " is already up to date.");
                }
            }

            // The package is restored before it is recorded, so a failed restore leaves nothing
            // staged for it.
            await BeltaroPackageManager.RestoreAsync(new[] { package }, progress, cancellationToken);

            // The identity is taken from the restored package rather than the request, so the
            // stored identity matches what was restored.
            var restoredIdentity = BeltaroPackageManager[package].Identity;
            if (stagedPackage != null)
            {
                stagedPackages.Remove(stagedPackage);
            }
            stagedPackages.Add(restoredIdentity);

            StagedPackagesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Deletes all staged packages.
        /// </summary>
        public void UnstageAllPackages()
        {
            stagedPackages.Clear();

            StagedPackagesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
