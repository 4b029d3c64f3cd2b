/*
 * Solution update 7 changes no files and lists the Cryptography and SignalR plugins for upgrade
 * under its own selection rule.
 */
using System.Linq;
using NuGet.Versioning;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update07;

internal class Update : IUpdate
{
    public int Version => 7;

    public PackageUpdate[] PackageUpdates => new PackageUpdate[]
    {
        new PackageUpdate("Lanmeno.Beltaro.Plugins.Cryptography", new NuGetVersion(99, 0, 11, "vnext"), new NuGetVersion(1, 1, 1), PackageType.Plugin),
        new PackageUpdate("Lanmeno.Beltaro.Plugins.SignalR", new NuGetVersion(99, 0, 3, "vnext"), new NuGetVersion(2, 0, 1), PackageType.Plugin),
    };

    /// <summary>
    /// Declared public in the class, this method implements the interface member, so calls through
    /// IUpdate run it instead of the default body.
    /// </summary>
    public IEnumerable<PackageUpdate> GetPackageUpdates(SolutionPackageInfo solutionPackageInfo, IApplicationContext context)
    {
        var packagesToInstall = new List<PackageUpdate>();

        foreach (var package in PackageUpdates)
        {
            // On the vNext channel any installed copy qualifies, whatever its version; on release
            // it qualifies only below the release target, e.g. SignalR 2.0.0 against 2.0.1.
            var solutionPackage = (package.PackageType == PackageType.SolutionDependency
                ? solutionPackageInfo.Dependencies
                : solutionPackageInfo.Plugins)
                .FirstOrDefault(p => p.Id.Equals(package.PackageId, StringComparison.InvariantCultureIgnoreCase)
                    && (context.Info.IsVNext || p.Version < package.ReleaseVersion));

            if (solutionPackage != null)
            {
                packagesToInstall.Add(package);
            }
        }

        return packagesToInstall;
    }

    public void UpdateSolution(SolutionItemFolder solution, ITypeResolver typeResolver)
    {
    }
}
