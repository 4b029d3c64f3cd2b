/*
 * Loads an assembly and its dependencies in a separate load context, resolving each requested name
 * to a path with a resolver built from the main assembly's path.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace Lanmeno.IxnoTo.Api.Helpers.TypeImport
{
    internal sealed class TypeImportAssemblyLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver resolver;

        public TypeImportAssemblyLoadContext(string assemblyPath)
        {
            resolver = new AssemblyDependencyResolver(assemblyPath);
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            var assemblyPath = resolver.ResolveAssemblyToPath(assemblyName);
            // Returning null lets the default context resolve names this resolver cannot map.
            return assemblyPath is null ? null : LoadFromAssemblyPath(assemblyPath);
        }
    }
}
