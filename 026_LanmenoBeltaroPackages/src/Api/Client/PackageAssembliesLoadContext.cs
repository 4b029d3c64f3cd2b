using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Loader;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    /// <summary>
    /// Represents an isolated context for loading assemblies from packages.
    /// </summary>
    /// <seealso cref="System.Runtime.Loader.AssemblyLoadContext" />
    public class PackageAssembliesLoadContext : AssemblyLoadContext
    {
        private readonly Func<IEnumerable<BeltaroPackage>> getPackagesInUse;
        private readonly ConcurrentDictionary<string, Assembly> resolvedAssembliesLookup;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAssembliesLoadContext" /> class.
        /// </summary>
        /// <param name="getPackagesInUse">A function returning an enumerable of packages in use.</param>
        public PackageAssembliesLoadContext(Func<IEnumerable<BeltaroPackage>> getPackagesInUse) : base(isCollectible: true)
        {
            this.getPackagesInUse = getPackagesInUse;
            // Resolutions are memoised by full assembly name for the lifetime of this context,
            // including null results.
            resolvedAssembliesLookup = [];
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            // When several packages in use provide the assembly, the highest version wins; with
            // none it resolves to null and the default context's rules apply.
            return resolvedAssembliesLookup.GetOrAdd(
                assemblyName.FullName,
                _ => getPackagesInUse()
                    .Select(package => package.TryResolve(assemblyName, out var assembly) ? assembly : null)
                    .Where(assembly => assembly != null)
                    .MaxBy(assembly => assembly!.GetName().Version));
        }
    }
}
