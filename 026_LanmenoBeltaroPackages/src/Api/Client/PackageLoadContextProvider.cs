/*
 * Keeps one load context per package identity, creating it on first request and reusing it
 * afterwards, and unloads the collectible ones on Dispose. Plugin dependency packages get
 * non-collectible contexts, so they stay loaded after Dispose.
 */
using System.Reflection;
using System.Runtime.Loader;
using NuGet.Packaging.Core;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    public sealed class PackageLoadContextProvider : IDisposable
    {
        private readonly Dictionary<PackageIdentity, BeltaroPackageLoadContext> packageLoadContextLookup = new Dictionary<PackageIdentity, BeltaroPackageLoadContext>();

        public void Dispose()
        {
            foreach (var context in packageLoadContextLookup.Values.Where(c => c.IsCollectible))
                context.Unload();
        }

        internal BeltaroPackageLoadContext GetLoadContext(BeltaroPackage package, string fileName, string[] searchDirectories, Func<AssemblyName, bool> resolveInLoadContext, bool isDebugPackage)
        {
            // A later call for the same identity returns the existing context and ignores its
            // other arguments.
            if (!packageLoadContextLookup.TryGetValue(package.Identity, out var loadContext))
            {
                loadContext = new BeltaroPackageLoadContext(package.Identity, fileName, searchDirectories, resolveInLoadContext, isDebugPackage, isCollectible: package is not PluginDependencyPackage);
                packageLoadContextLookup.Add(package.Identity, loadContext);
            }
            return loadContext;
        }
    }
}
