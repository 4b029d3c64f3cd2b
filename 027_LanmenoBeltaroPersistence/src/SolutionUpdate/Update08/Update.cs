/*
 * Solution update 8 leaves the solution files untouched and only lists the Text plugin for
 * upgrade, with separate vNext and release target versions.
 */
using NuGet.Versioning;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update08;

internal class Update : IUpdate
{
    public int Version => 8;

    public PackageUpdate[] PackageUpdates => new PackageUpdate[]
    {
        new PackageUpdate("Lanmeno.Beltaro.Plugins.Text", new NuGetVersion(99, 0, 18, "vnext"), new NuGetVersion(2, 0, 0), PackageType.Plugin),
    };

    public void UpdateSolution(SolutionItemFolder solution, ITypeResolver typeResolver)
    {
    }
}
