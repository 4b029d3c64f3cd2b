/*
 * Describes one numbered solution update: a version, the packages to upgrade and a rewrite of the
 * solution folder. The default GetPackageUpdates returns each listed package that the solution
 * already has under the same id, ignoring case, at a version below the target for the current
 * channel. Packages the solution lacks are never returned.
 */
using System.Linq;
using NuGet.Versioning;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate;

internal interface IUpdate
{
    int Version { get; }

    PackageUpdate[] PackageUpdates { get; }

    void UpdateSolution(SolutionItemFolder solution, ITypeResolver typeResolver);

    public IEnumerable<PackageUpdate> GetPackageUpdates(
        SolutionPackageInfo solutionPackageInfo, IApplicationContext context)
    {
        var packagesToInstall = new List<PackageUpdate>();

        foreach (var package in PackageUpdates)
        {
            // The package type picks the list to search: solution dependencies, or plugins for
            // every other type.
            var solutionPackage = (package.PackageType == PackageType.SolutionDependency
                ? solutionPackageInfo.Dependencies
                : solutionPackageInfo.Plugins)
                .FirstOrDefault(p => p.Id.Equals(package.PackageId, StringComparison.InvariantCultureIgnoreCase)
                    && ((context.Info.IsVNext && p.Version < package.VNextVersion)
                        || (!context.Info.IsVNext && p.Version < package.ReleaseVersion)));

            if (solutionPackage != null)
            {
                packagesToInstall.Add(package);
            }
        }

        return packagesToInstall;
    }
}
