/*
 * Serves as the base for package managers that find packages through a NuGet package manager,
 * built from a local packages path, a repository source and the target framework. Each package is
 * wrapped once in a typed object that derived classes build in Create, and RestoreAsync hands
 * restore work straight to the NuGet layer.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.Packages.Api.Client.NuGet;
using Lanmeno.Beltaro.Packages.Api.Extensions;
using Lanmeno.Beltaro.Packages.Api.Server;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    public abstract class BeltaroPackageManager<PackageType> where PackageType : BeltaroPackage
    {
        private readonly PackageManager nuGetPackageManager;
        private readonly BeltaroPackageCache<PackageType> cache;
        protected readonly Func<AssemblyName, bool> resolveInLoadContext;

        public BeltaroPackageManager(string packagesPath, string beltaroNuGetUri, bool isOfflinePackageSource, FrameworkName targetFramework, Func<AssemblyName, bool> resolveInLoadContext, Action<string, TraceLevel> loggerCallback)
        {
            this.resolveInLoadContext = resolveInLoadContext;
            nuGetPackageManager = new PackageManager(packagesPath, new NuGetRepositories(beltaroNuGetUri, isOfflinePackageSource), targetFramework.ToNuGetFramework(), loggerCallback);
            cache = new BeltaroPackageCache<PackageType>();
        }

        public PackageType this[PackageIdentity identity]
        {
            get
            {
                // The first lookup for an identity builds the wrapper from the matching installed
                // package, or from null if none matches; later lookups return the cached object.
                if (!cache.Contains(identity))
                    cache.Add(Create(identity, nuGetPackageManager.Packages.FirstOrDefault(p => p.Identity.Equals(identity))));
                return cache[identity];
            }
        }

        /// <summary>
        /// Receives null when the identity is not among the installed packages; each implementation
        /// decides whether that is an error.
        /// </summary>
        internal abstract PackageType Create(PackageIdentity identity, IPackage? existingPackage);

        public virtual async Task<PackageRestoreResult> RestoreAsync(IEnumerable<PackageIdentity> packages, IProgress<string> progress, CancellationToken cancellationToken, bool allowWarnings = false)
        {
            return await nuGetPackageManager.RestoreAsync(packages, progress, cancellationToken, allowWarnings);
        }
    }
}
