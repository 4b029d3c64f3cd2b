/*
 * Opens a scope in which assemblies come from the packages in use. It creates a collectible
 * package context, makes it the contextual reflection context, and hooks the default context's
 * Resolving event so that failed default loads are answered from plugin dependency packages.
 * Dispose undoes all three steps, so the scope must be disposed to remove the hook and unload the
 * context.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    /// <summary>
    /// Represents an isolated context for loading assemblies from packages.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public sealed class PackageAssembliesLoadingScope : IDisposable
    {
        private readonly Func<IEnumerable<BeltaroPackage>> getPackagesInUse;
        private readonly PackageAssembliesLoadContext packageAssembliesLoadContext;
        private readonly AssemblyLoadContext.ContextualReflectionScope assemblyLoadContextScope;
        /// <summary>
        /// Keyed by full assembly name; it also stores null for names that no package could
        /// resolve, so a miss is remembered and not retried.
        /// </summary>
        private readonly Dictionary<string, Assembly> resolvedAssembliesLookup = new Dictionary<string, Assembly>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAssembliesLoadingScope" /> class.
        /// </summary>
        /// <param name="getPackagesInUse">A function returning an enumerable of packages in use.</param>
        public PackageAssembliesLoadingScope(Func<IEnumerable<BeltaroPackage>> getPackagesInUse)
        {
            this.getPackagesInUse = getPackagesInUse;
            packageAssembliesLoadContext = new PackageAssembliesLoadContext(this.getPackagesInUse);
            // While entered, loads that use the contextual reflection context, such as
            // Assembly.Load by name, go to the package context.
            assemblyLoadContextScope = packageAssembliesLoadContext.EnterContextualReflection();
            AssemblyLoadContext.Default.Resolving += ResolveAssembly;
        }

        public void Dispose()
        {
            assemblyLoadContextScope.Dispose();
            packageAssembliesLoadContext.Unload();
            AssemblyLoadContext.Default.Resolving -= ResolveAssembly;
        }

        public Assembly LoadFromAssemblyPath(string assemblyFilePath)
        {
            return packageAssembliesLoadContext.LoadFromAssemblyPath(assemblyFilePath);
        }

        public Assembly LoadFromStream(Stream assemblyStream)
        {
            return packageAssembliesLoadContext.LoadFromStream(assemblyStream);
        }

        private Assembly? ResolveAssembly(AssemblyLoadContext assemblyLoadContext, AssemblyName assemblyName)
        {
            lock (resolvedAssembliesLookup)
            {
                if (resolvedAssembliesLookup.TryGetValue(assemblyName.FullName, out var cachedAssembly))
                    return cachedAssembly;
            }

            var resolvedAssemblies = new List<Assembly>();
            // Only plugin dependency packages are asked here, while the package context asks every
            // package in use.
            foreach (var dependencyPackage in getPackagesInUse().OfType<PluginDependencyPackage>())
            {
                if (dependencyPackage.TryResolve(assemblyName, out var resolvedAssembly))
                    resolvedAssemblies.Add(resolvedAssembly);
            }
            var selectedAssembly = resolvedAssemblies.MaxBy(a => a.GetName().Version);

            // Two concurrent misses for the same name may both reach here; the last one is kept.
            lock (resolvedAssembliesLookup)
                resolvedAssembliesLookup[assemblyName.FullName] = selectedAssembly!;
            return selectedAssembly;
        }
    }
}
