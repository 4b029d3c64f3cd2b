/*
 * Creates plugin dependency packages that share one load context provider and the base class's
 * resolve callback. Each package must already be installed, and its entry assembly is the single
 * dll found in its single resolve path; anything else throws.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using NuGet.Packaging.Core;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    public class PluginDependencyPackageManager : BeltaroPackageManager<PluginDependencyPackage>
    {
        private readonly PackageLoadContextProvider packageLoadContextProvider;

        public PluginDependencyPackageManager(string packagesPath, string beltaroNuGetUri, bool isOfflinePackageSource, FrameworkName targetFramework, Func<AssemblyName, bool> resolveInLoadContext, Action<string, TraceLevel> loggerCallback, PackageLoadContextProvider packageLoadContextProvider) : base(packagesPath, beltaroNuGetUri, isOfflinePackageSource, targetFramework, resolveInLoadContext, loggerCallback)
        {
            this.packageLoadContextProvider = packageLoadContextProvider;
        }

        internal override PluginDependencyPackage Create(PackageIdentity identity, IPackage? existingPackage)
        {
            // An identity that is not installed is rejected here, so the indexer throws before
            // anything is cached.
            if (existingPackage == null)
                throw new Exception($"Cannot create a plugin dependency package for {identity}.");
            return new PluginDependencyPackage(existingPackage, GetAssemblyFilePath(existingPackage), resolveInLoadContext, packageLoadContextProvider);
        }

        internal static string GetAssemblyFilePath(IPackage package)
        {
            // Exactly one resolve path and exactly one top-level dll are required; a folder
            // holding A.dll and B.dll throws instead of picking one.
            if (package.LocalResolvePaths.Length != 1)
                throw new Exception($"ResolvePaths for {package.Identity} contains an invalid number of elements.");
            var files = Directory.GetFiles(package.LocalResolvePaths.First(), "*.dll");
            if (files.Length != 1)
                throw new Exception($"{package.Identity} contains an invalid number of package files.");
            return files.First();
        }
    }
}
