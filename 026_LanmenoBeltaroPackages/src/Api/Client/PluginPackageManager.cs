using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using Lanmeno.Beltaro.Packages.Api.Client.NuGet;
using Lanmeno.Beltaro.Packages.Api.Helpers;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    /// <summary>
    /// Restores plugin packages and checks each against the installed interface versions. A debug
    /// plugin takes the place of a package with the same identity.
    /// </summary>
    public class PluginPackageManager : BeltaroPackageManager<PluginPackage>
    {
        private readonly string packagesPath;
        private readonly NuGetVersion beltaroPluginInterfacesVersion;
        private readonly NuGetVersion beltaroStandardPluginInterfacesVersion;
        private readonly NuGetVersion beltaroAsyncPluginInterfacesVersion;
        private readonly DebugPluginPackage debugPluginPackage;
        private readonly PackageLoadContextProvider packageLoadContextProvider;

        public PluginPackageManager(string packagesPath, string beltaroNuGetUri, bool isOfflinePackageSource, FrameworkName targetFramework, Version pluginVersion, Version standardPluginVersion, Version asyncPluginVersion, DebugPluginPackage debugPluginPackage, Func<AssemblyName, bool> resolveInLoadContext, Action<string, TraceLevel> loggerCallback, PackageLoadContextProvider packageLoadContextProvider) : base(packagesPath, beltaroNuGetUri, isOfflinePackageSource, targetFramework, resolveInLoadContext, loggerCallback)
        {
            this.packagesPath = packagesPath;
            beltaroPluginInterfacesVersion = new NuGetVersion(pluginVersion);
            beltaroStandardPluginInterfacesVersion = new NuGetVersion(standardPluginVersion);
            beltaroAsyncPluginInterfacesVersion = new NuGetVersion(asyncPluginVersion);
            this.debugPluginPackage = debugPluginPackage;
            this.packageLoadContextProvider = packageLoadContextProvider;
        }

        /// <summary>
        /// The debug plugin is loaded from its own directory and is never restored from a feed.
        /// </summary>
        public override Task<PackageRestoreResult> RestoreAsync(IEnumerable<PackageIdentity> packages, IProgress<string> progress, CancellationToken cancellationToken, bool allowWarnings = false)
        {
            return base.RestoreAsync(packages.Where(p => debugPluginPackage?.Identity.Equals(p) != true), progress, cancellationToken, allowWarnings);
        }

        internal override PluginPackage Create(PackageIdentity identity, IPackage? existingPackage)
        {
            IPackage package = debugPluginPackage?.Identity.Equals(identity) == true ? debugPluginPackage : existingPackage;
            if (package == null)
                throw new Exception($"Cannot create a plugin package for {identity}.");

            // The first assembly holding functions, services or types is the plugin's entry
            // assembly, as the older component scan chose it.
            var assemblyInfo = PluginAssemblyParser.Parse(package, packagesPath).FirstOrDefault(a => a.ContainsItems);
            if (assemblyInfo == null)
                throw new Exception($"{identity} contains no plugin functions, services or types.");

            return new PluginPackage(package, beltaroPluginInterfacesVersion, beltaroStandardPluginInterfacesVersion, beltaroAsyncPluginInterfacesVersion, assemblyInfo, resolveInLoadContext, packageLoadContextProvider);
        }
    }
}
