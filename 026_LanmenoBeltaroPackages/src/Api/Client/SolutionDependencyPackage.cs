/*
 * Describes a solution dependency package after checking that the wrapped package is one and that
 * each interface set it references is compatible with the host's version of that set. Unlike a
 * plugin, it needs no plugin interfaces reference: each of the four checks is skipped when the
 * package does not reference that set. Its entry assembly path is supplied by the caller rather
 * than parsed from an assembly.
 */
using NuGet.Versioning;
using System;
using Lanmeno.Beltaro.Packages.Api.Exceptions;
using Lanmeno.Beltaro.Packages.Api.Extensions;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    public class SolutionDependencyPackage : BeltaroPackage
    {
        /// <summary>
        /// The base constructor runs first with the given entry assembly path, so it executes even
        /// when a check below rejects the package.
        /// </summary>
        internal SolutionDependencyPackage(
            IPackage package,
            NuGetVersion beltaroPluginInterfacesVersion,
            NuGetVersion beltaroStandardPluginInterfacesVersion,
            NuGetVersion beltaroAsyncPluginInterfacesVersion,
            NuGetVersion beltaroCompilationInterfacesVersion,
            string entryAssemblyFilePath,
            Func<System.Reflection.AssemblyName, bool> resolveInLoadContext,
            PackageLoadContextProvider packageLoadContextProvider)
            : base(
                  package,
                  entryAssemblyFilePath,
                  resolveInLoadContext,
                  packageLoadContextProvider)
        {
            // A package that is not a solution dependency raises a plain Exception; incompatible
            // references raise PackageNotCompatibleException.
            if (!package.IsSolutionDependency())
                throw new Exception($"{package.Identity} is not a solution dependency package.");

            if (package.HasPluginInterfacesReference(out var pluginInterfacesVersion) &&
                !beltaroPluginInterfacesVersion.IsCompatibleWith(pluginInterfacesVersion))
                throw new PackageNotCompatibleException($"Solution dependency {package.Identity} is not compatible with plugin interfaces version {beltaroPluginInterfacesVersion}.");

            if (package.HasStandardInterfacesReference(out var stdPluginInterfacesVersion) &&
                !beltaroStandardPluginInterfacesVersion.IsCompatibleWith(stdPluginInterfacesVersion))
                throw new PackageNotCompatibleException($"Solution dependency {package.Identity} is not compatible with standard plugin interfaces version {beltaroStandardPluginInterfacesVersion}.");
            if (package.HasAsyncInterfacesReference(out var asyncPluginInterfacesVersion) &&
                !beltaroAsyncPluginInterfacesVersion.IsCompatibleWith(asyncPluginInterfacesVersion))
                throw new PackageNotCompatibleException($"Solution dependency {package.Identity} is not compatible with async plugin interfaces version {beltaroAsyncPluginInterfacesVersion}.");

            // The compilation interfaces check is the one this type adds beyond the three plugin
            // interface checks.
            if (package.HasCompilationInterfacesReference(out var compilationInterfacesVersion) &&
                !beltaroCompilationInterfacesVersion.IsCompatibleWith(compilationInterfacesVersion))
                throw new PackageNotCompatibleException($"Solution dependency {package.Identity} is not compatible with compilation interfaces version {beltaroCompilationInterfacesVersion}.");
        }
    }
}
