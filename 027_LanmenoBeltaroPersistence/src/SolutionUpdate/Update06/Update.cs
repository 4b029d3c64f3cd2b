/*
 * Solution update 6 leaves the solution files untouched and only lists the Excel plugin for
 * upgrade, with separate vNext and release target versions.
 */
using System;
using NuGet.Versioning;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update06;

internal class Update : IUpdate
{
    public int Version => 6;

    public PackageUpdate[] PackageUpdates => new PackageUpdate[]
    {
        new PackageUpdate("Lanmeno.Beltaro.Plugins.Excel", new NuGetVersion(99, 0, 4, "vnext"), new NuGetVersion(1, 0, 1), PackageType.Plugin),
    };

    public void UpdateSolution(SolutionItemFolder solution, ITypeResolver typeResolver)
    {
    }
}
