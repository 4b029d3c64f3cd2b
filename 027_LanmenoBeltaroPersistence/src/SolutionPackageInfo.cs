using System;
using System.Collections.Generic;
using System.Linq;
using NuGet.Packaging.Core;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Exposes information about a solution's package dependencies.
    /// </summary>
    public sealed class SolutionPackageInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionPackageInfo"/> class with the given package dependencies.
        /// </summary>
        /// <param name="plugins">Package identities for the solution's plugins.</param>
        /// <param name="dependencies">Package identities for the solution's dependencies.</param>
        internal SolutionPackageInfo(IEnumerable<PackageIdentity> plugins, IEnumerable<PackageIdentity> dependencies)
        {
            // The sequences are stored as given without copying; update methods materialize their
            // results with ToArray.
            Plugins = plugins;
            Dependencies = dependencies;
        }

        /// <summary>
        /// Gets package identifiers for the solution's plugins.
        /// </summary>
        public IEnumerable<PackageIdentity> Plugins { get; }

        /// <summary>
        /// Gets package identifiers for the solution's dependencies.
        /// </summary>
        public IEnumerable<PackageIdentity> Dependencies { get; }

        /// <summary>
        /// Updates the solution package info using the specified plugin updates.
        /// </summary>
        /// <param name="pluginPackagesToUpdate">The plugin updates to apply.</param>
        /// <param name="didUpdate">Whether this resulted in any updates.</param>
        /// <returns>A new solution package info with the plugin updates applied.</returns>
        public SolutionPackageInfo UpdatePluginPackages(IEnumerable<PackageIdentity> pluginPackagesToUpdate, out bool didUpdate)
        {
            // An update is needed when a package ID is not present yet, ignoring case, or when an
            // existing ID is given a different version.
            if (
                    (pluginPackagesToUpdate.Any(p => !Plugins.Any(existingPackage => existingPackage.Id.Equals(p.Id, StringComparison.InvariantCultureIgnoreCase))))
                    ||
                    Plugins.Any(p => HasUpdate(p, pluginPackagesToUpdate))
                )
            {
                didUpdate = true;
                return new SolutionPackageInfo
                (
                    Plugins.Where(existingPackage => !pluginPackagesToUpdate.Any(p => p.Id.Equals(existingPackage.Id, StringComparison.InvariantCultureIgnoreCase)))
                    .Concat(pluginPackagesToUpdate).ToArray(),
                    Dependencies
                );
            }
            else
            {
                didUpdate = false;
                // When nothing changes, the same instance is returned, so callers can compare by
                // reference as well as checking didUpdate.
                return this;
            }
        }

        /// <summary>
        /// Updates the solution package info using the specified dependency updates.
        /// </summary>
        /// <param name="dependencyPackagesToUpdate">The dependency updates to apply.</param>
        /// <param name="didUpdate">Whether this resulted in any updates.</param>
        /// <returns>A new solution package info with the dependency updates applied.</returns>
        public SolutionPackageInfo UpdateDependencyPackages(IEnumerable<PackageIdentity> dependencyPackagesToUpdate, out bool didUpdate)
        {
            if (
                (dependencyPackagesToUpdate.Any(p => !Dependencies.Any(existingPackage => existingPackage.Id.Equals(p.Id, StringComparison.InvariantCultureIgnoreCase))))
                ||
                Dependencies.Any(p => HasUpdate(p, dependencyPackagesToUpdate))
            )
            {
                didUpdate = true;
                var updatedDependencyPackages = Dependencies
                    .Where(existingPackage => !dependencyPackagesToUpdate.Any(p => p.Id.Equals(existingPackage.Id, StringComparison.InvariantCultureIgnoreCase)))
                    .Concat(dependencyPackagesToUpdate).ToArray();
                return new SolutionPackageInfo(Plugins, updatedDependencyPackages);
            }
            else
            {
                didUpdate = false;
                return this;
            }
        }

        /// <summary>
        /// Checks whether there is an update available for the specified existing package.
        /// </summary>
        /// <param name="existingPackage">The package identity of the existing package.</param>
        /// <param name="upToDatePackages">A collection of up-to-date package identities.</param>
        /// <returns>Whether an up-to-date package exists with the same ID and a different version than the existing package.</returns>
        private static bool HasUpdate(PackageIdentity existingPackage, IEnumerable<PackageIdentity> upToDatePackages)
        {
            // This comparison uses OrdinalIgnoreCase, while the callers use
            // InvariantCultureIgnoreCase; the two agree for ordinary ASCII package IDs.
            return upToDatePackages.Any(p => p.Id.Equals(existingPackage.Id, StringComparison.OrdinalIgnoreCase) && p.Version != existingPackage.Version);
        }
    }
}
