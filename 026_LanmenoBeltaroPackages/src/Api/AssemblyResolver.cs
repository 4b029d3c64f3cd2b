using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Lanmeno.Beltaro.Packages.Api.Client;

namespace Lanmeno.Beltaro.Packages.Api
{
    /// <summary>
    /// Attempts to resolve assembly dependencies of installed packages.
    /// </summary>
    public sealed class AssemblyResolver : IDisposable
    {
        private readonly Func<IEnumerable<BeltaroPackage>> packagesInUse;
        private readonly Dictionary<string, Assembly> resolvedAssembliesLookup = new Dictionary<string, Assembly>();

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="packagesInUse">Called on demand to get packages to resolve against.</param>
        public AssemblyResolver(Func<IEnumerable<BeltaroPackage>> packagesInUse)
        {
            this.packagesInUse = packagesInUse;
            AssemblyLoadContext.Default.Resolving += this.ResolveAssembly;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Unsubscribing releases the default load context's reference to this instance.
            AssemblyLoadContext.Default.Resolving -= this.ResolveAssembly;
        }

        /// <summary>
        /// Clears the cache of previously resolved assemblies. Use when re-installing packages
        /// so future resolutions can adopt new versions.
        /// </summary>
        public void ClearResolvedAssembliesCache()
        {
            this.resolvedAssembliesLookup.Clear();
        }

        private Assembly ResolveAssembly(AssemblyLoadContext context, AssemblyName assemblyName)
        {
            // The key is the full name, including version, culture and public key token, so each
            // requested version is cached separately.
            if (this.resolvedAssembliesLookup.TryGetValue(assemblyName.FullName, out var ass))
                return ass;

            var resolvedAssemblies = new List<Assembly>();

            // The packages are fetched afresh on every cache miss, so newly installed packages are
            // seen.
            foreach (var package in this.packagesInUse())
            {
                if (package.TryResolve(assemblyName, out ass)) resolvedAssemblies.Add(ass);
            }

            // When several packages supply the assembly, the highest version wins. If none does,
            // MaxBy returns null, and that null is cached too, so later requests skip the packages
            // until the cache is cleared.
            var resolvedAssembly = resolvedAssemblies.MaxBy(a => a.GetName().Version);
            this.resolvedAssembliesLookup.Add(assemblyName.FullName, resolvedAssembly);
            return resolvedAssembly;
        }
    }
}
