/*
 * Solution update 10 leaves files untouched and lists the SignalR and Cryptography plugins again
 * at higher targets, using the default selection, so only copies older than the current channel's
 * target qualify.
 */
using NuGet.Versioning;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update10;

internal class Update : IUpdate
{
    public int Version => 10;

    public PackageUpdate[] PackageUpdates => new PackageUpdate[]
    {
        new PackageUpdate("Lanmeno.Beltaro.Plugins.SignalR", new NuGetVersion(99, 0, 11, "vnext"), new NuGetVersion(3, 0, 0), PackageType.Plugin),
        new PackageUpdate("Lanmeno.Beltaro.Plugins.Cryptography", new NuGetVersion(99, 0, 18, "vnext"), new NuGetVersion(3, 0, 0), PackageType.Plugin),
    };

    public void UpdateSolution(SolutionItemFolder solution, ITypeResolver typeResolver)
    {
    }
}
