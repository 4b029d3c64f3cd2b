/*
 * Creates function and service providers from stored assembly-qualified type names for one
 * package. CreateInstance first loads the name as stored and, only when that fails, asks the
 * handler passed in for a replacement name under this resolver's package id. The two explicit
 * Create implementations then cast the instance and throw when it is not the expected provider
 * type.
 */
using System;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Resolves the type names of one package's components: a name that does not load as it is
    /// stored is mapped by the handler the store was given (the component manager's mapping of
    /// the package's renamed types).
    /// </summary>
    internal class TypeResolver : ITypeResolver, IFunctionProviderResolver, IServiceProviderResolver
    {
        private readonly string packageId;
        private readonly Store.TryResolveTypeHandler tryResolveType;

        public TypeResolver(string packageId, Store.TryResolveTypeHandler tryResolveType)
        {
            this.packageId = packageId;
            this.tryResolveType = tryResolveType;
        }

        /// <summary>
        /// Returns false without calling anything when no handler was given. resolvedTypeName is
        /// set to null first so the out value is defined on that path.
        /// </summary>
        public bool TryGetResolvedTypeName(string typeName, out string resolvedTypeName)
        {
            resolvedTypeName = null;
            return tryResolveType != null && tryResolveType(packageId, typeName, out resolvedTypeName);
        }

        FunctionProvider IFunctionProviderResolver.Create(string typeAssemblyQualifiedName, object[] additionalParameters)
        {
            return CreateInstance(typeAssemblyQualifiedName, additionalParameters) as FunctionProvider
                ?? throw new Exception($"The provided type [{typeAssemblyQualifiedName}] is not a function provider type.");
        }

        ServiceProvider IServiceProviderResolver.Create(string typeAssemblyQualifiedName, object[] additionalParameters)
        {
            return CreateInstance(typeAssemblyQualifiedName, additionalParameters) as ServiceProvider
                ?? throw new Exception($"The provided type [{typeAssemblyQualifiedName}] is not a service provider type.");
        }

        private object CreateInstance(string typeAssemblyQualifiedName, object[] additionalParameters)
        {
            var type = Type.GetType(typeAssemblyQualifiedName);
            // The resolved name is loaded once; no further resolution is tried if it fails too.
            if (type == null && TryGetResolvedTypeName(typeAssemblyQualifiedName, out var resolvedTypeName))
                type = Type.GetType(resolvedTypeName);

            if (type == null)
                throw new Exception($"Cannot create an instance of type {typeAssemblyQualifiedName}.");

            // A null parameter array is treated as empty, which selects the parameterless
            // constructor.
            return Activator.CreateInstance(type, additionalParameters ?? Array.Empty<object>());
        }
    }
}
