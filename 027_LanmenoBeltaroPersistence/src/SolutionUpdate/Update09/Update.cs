/*
 * Solution update 9 leaves files untouched and lists the Compilation package as a solution
 * dependency, so the default selection searches the solution's dependencies rather than its
 * plugins.
 */
using NuGet.Versioning;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update09;

internal class Update : IUpdate
{
    public int Version => 9;

    public PackageUpdate[] PackageUpdates => new PackageUpdate[]
    {
        new PackageUpdate("Lanmeno.Beltaro.SolutionDependencies.Compilation", new NuGetVersion(99, 0, 96, "vnext"), new NuGetVersion(3, 0, 0), PackageType.SolutionDependency),
    };

    public void UpdateSolution(SolutionItemFolder solution, ITypeResolver typeResolver)
    {
    }
}
