/*
 * Marks a package as a plugin dependency, which gets a non-collectible load context and is the
 * only kind searched when default loading fails.
 */
using System.Reflection;
using NuGet.Packaging.Core;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    public class PluginDependencyPackage : BeltaroPackage
    {
        internal PluginDependencyPackage(IPackage package, string entryAssemblyFilePath, Func<AssemblyName, bool> resolveInLoadContext, PackageLoadContextProvider packageLoadContextProvider) : base(package, entryAssemblyFilePath, resolveInLoadContext, packageLoadContextProvider)
        {}
    }
}
