/*
 * Builds solution dependency packages on top of the shared package manager base. The constructor
 * hands the feed, path, framework and logging settings to the base class and keeps four interface
 * versions as NuGet versions. Create then wraps an already restored package together with those
 * versions, its assembly path and the load context provider. Restoring is left entirely to the
 * base class, since no restore method is overridden here.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using NuGet.Packaging.Core;
using NuGet.Versioning;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    /// <summary>
    /// Restores solution dependency packages and checks each against the installed interface
    /// versions.
    /// </summary>
    public class SolutionDependencyPackageManager : BeltaroPackageManager<SolutionDependencyPackage>
    {
        /// <summary>
        /// Converted once in the constructor, so every package built by Create is handed the same
        /// four version objects.
        /// </summary>
        private readonly NuGetVersion beltaroPluginInterfacesVersion;
        private readonly NuGetVersion beltaroStandardPluginInterfacesVersion;
        private readonly NuGetVersion beltaroAsyncPluginInterfacesVersion;
        private readonly NuGetVersion beltaroCompilationInterfacesVersion;
        private readonly PackageLoadContextProvider packageLoadContextProvider;

        public SolutionDependencyPackageManager(string packagesPath, string beltaroNuGetUri, bool isOfflinePackageSource, FrameworkName targetFramework, Version pluginVersion, Version standardPluginVersion, Version asyncPluginVersion, Version compilationVersion, Func<AssemblyName, bool> resolveInLoadContext, Action<string, TraceLevel> loggerCallback, PackageLoadContextProvider packageLoadContextProvider) : base(packagesPath, beltaroNuGetUri, isOfflinePackageSource, targetFramework, resolveInLoadContext, loggerCallback)
        {
            beltaroPluginInterfacesVersion = new NuGetVersion(pluginVersion);
            beltaroStandardPluginInterfacesVersion = new NuGetVersion(standardPluginVersion);
            beltaroAsyncPluginInterfacesVersion = new NuGetVersion(asyncPluginVersion);
            beltaroCompilationInterfacesVersion = new NuGetVersion(compilationVersion);
            this.packageLoadContextProvider = packageLoadContextProvider;
        }

        /// <summary>
        /// No debug package can stand in here, so the identity is used only in the error message.
        /// The assembly path comes from the plugin dependency manager's static helper.
        /// </summary>
        internal override SolutionDependencyPackage Create(PackageIdentity identity, IPackage? existingPackage)
        {
            // A solution dependency must already be restored; there is no fallback.
            if (existingPackage == null)
                throw new Exception($"Cannot create a solution dependency package for {identity}.");

            // Like a plugin dependency, a solution dependency is loaded from its single assembly.
            return new SolutionDependencyPackage(existingPackage, beltaroPluginInterfacesVersion, beltaroStandardPluginInterfacesVersion, beltaroAsyncPluginInterfacesVersion, beltaroCompilationInterfacesVersion, PluginDependencyPackageManager.GetAssemblyFilePath(existingPackage), resolveInLoadContext, packageLoadContextProvider);
        }
    }
}
