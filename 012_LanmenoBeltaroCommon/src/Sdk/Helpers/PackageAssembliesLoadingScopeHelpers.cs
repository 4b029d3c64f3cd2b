/*
 * Creates a loading scope whose package list joins the solution dependency manager's and the
 * plugin manager's packages in use; the lambda reads both lists only when the scope calls it.
 */
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Packages.Api.Client;

namespace Lanmeno.Beltaro.Common.Sdk.Helpers
{
    public static class PackageAssembliesLoadingScopeHelpers
    {
        public static PackageAssembliesLoadingScope Create(
            SolutionDependencyManager solutionDependenyManager,
            PluginManager pluginManager)
        {
            return new PackageAssembliesLoadingScope(() => solutionDependenyManager
                        .PackagesInUse
                        .Concat<Packages.Api.Client.BeltaroPackage>(pluginManager.PackagesInUse));
        }
    }
}
