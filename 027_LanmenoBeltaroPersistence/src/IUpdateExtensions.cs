using System.Linq;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.SolutionUpdate;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Exposes functionality to retrieve updated package information.
    /// </summary>
    internal static class IUpdateExtensions
    {
        /// <summary>
        /// Gets the package information for the solution updated using the specified update.
        /// </summary>
        /// <param name="update">The update to apply to the solution's package information.</param>
        /// <param name="solutionPackageInfo">The solution's current package information.</param>
        /// <param name="context">Object representing the application's context.</param>
        /// <returns>The updated package information.</returns>
        public static SolutionPackageInfo UpdateSolutionPackageInfo(this IUpdate update, SolutionPackageInfo solutionPackageInfo, IApplicationContext context)
        {
            // The update list is materialized by neither query below and is enumerated once for
            // each, so GetPackageUpdates output should be repeatable.
            var packagesToUpdate = update.GetPackageUpdates(solutionPackageInfo, context);

            // The version taken depends on the context: the VNext version when the application is
            // running as VNext, otherwise the release version.
            var pluginsToUpdate = packagesToUpdate
                .Where(x => x.PackageType == PackageType.Plugin)
                .Select(x => new PackageIdentity
                (
                    x.PackageId,
                    context.Info.IsVNext ? x.VNextVersion : x.ReleaseVersion
                ));

            var dependenciesToUpdate = packagesToUpdate
                .Where(x => x.PackageType == PackageType.SolutionDependency)
                .Select(x => new PackageIdentity
                (
                    x.PackageId,
                    context.Info.IsVNext ? x.VNextVersion : x.ReleaseVersion
                ));

            // Plugins and dependencies are updated on separate chained copies; the didUpdate flags
            // are discarded because the result is returned either way.
            return solutionPackageInfo
                .UpdatePluginPackages(pluginsToUpdate, out var _)
                .UpdateDependencyPackages(dependenciesToUpdate, out var _);
        }
    }
}
