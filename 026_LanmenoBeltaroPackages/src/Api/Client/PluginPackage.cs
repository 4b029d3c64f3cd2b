/*
 * Builds a plugin package description on top of the shared package base after checking that the
 * wrapped package is a plugin and that its interface references fit the host's interface versions.
 * The plugin interfaces check always runs; the standard and async checks run only when the package
 * references those interfaces. Type names come from the parsed assembly info, and the obsolete
 * flag from the package itself.
 */
using NuGet.Versioning;
using System;
using Lanmeno.Beltaro.Packages.Api.Exceptions;
using Lanmeno.Beltaro.Packages.Api.Extensions;
using Lanmeno.Beltaro.Packages.Api.Helpers;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    public class PluginPackage : BeltaroPackage
    {
        /// <summary>
        /// The base constructor runs before these checks, so its work happens even for a package
        /// that is then rejected.
        /// </summary>
        internal PluginPackage(
            IPackage package,
            NuGetVersion beltaroPluginInterfacesVersion,
            NuGetVersion beltaroStandardPluginInterfacesVersion,
            NuGetVersion beltaroAsyncPluginInterfacesVersion,
            PluginAssemblyParser assemblyInfo,
            Func<System.Reflection.AssemblyName, bool> resolveInLoadContext,
            PackageLoadContextProvider packageLoadContextProvider)
            : base(
                  package,
                  assemblyInfo.AssemblyFilePath,
                  resolveInLoadContext,
                  packageLoadContextProvider)
        {
            // A non-plugin raises a plain Exception, while version mismatches raise
            // PackageNotCompatibleException, so callers can tell the two cases apart.
            if (!package.IsPlugin(out var beltaroPluginReferenceVersion))
                throw new Exception($"{package.Identity} is not a plugin package.");

            if (!beltaroPluginInterfacesVersion.IsCompatibleWith(beltaroPluginReferenceVersion))
                throw new PackageNotCompatibleException($"Plugin {package.Identity} is not compatible with plugin interfaces version {beltaroPluginInterfacesVersion}.");

            // The && short-circuits, so a package with no standard interfaces reference passes
            // this check.
            if (package.IsStandardPlugin(out var beltaroStdPluginReferenceVersion) &&
                !beltaroStandardPluginInterfacesVersion.IsCompatibleWith(beltaroStdPluginReferenceVersion))
                throw new PackageNotCompatibleException($"Plugin {package.Identity} is not compatible with standard plugin interfaces version {beltaroStandardPluginInterfacesVersion}.");
            if (package.IsAsyncPlugin(out var beltaroAsyncPluginReferenceVersion) &&
                !beltaroAsyncPluginInterfacesVersion.IsCompatibleWith(beltaroAsyncPluginReferenceVersion))
                throw new PackageNotCompatibleException($"Plugin {package.Identity} is not compatible with async plugin interfaces version {beltaroAsyncPluginInterfacesVersion}.");

            FunctionTypeNames = assemblyInfo.FunctionTypeNames;
            ServiceTypeNames = assemblyInfo.ServiceTypeNames;
            TypeTypeNames = assemblyInfo.TypeTypeNames;
            TypeResolverTypeName = assemblyInfo.TypeResolverTypeName;
            IsObsolete = package.IsObsolete();
        }

        public string[] FunctionTypeNames { get; }
        public string[] ServiceTypeNames { get; }
        public string[] TypeTypeNames { get; }
        public string TypeResolverTypeName { get; }
        public bool IsObsolete { get; }
    }
}
