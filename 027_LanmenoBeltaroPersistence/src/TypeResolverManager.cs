using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Handles the logic of resolving component types to their Assemblies.
    /// </summary>
    class TypeResolverManager
    {
        /// <summary>
        /// Cached per instance, so one lookup per component type and one resolver per package for
        /// the life of this manager.
        /// </summary>
        IBeltaroFile beltaroFile;
        Store.TryResolveTypeHandler tryResolveType;
        Dictionary<string, string> typeNamePackageIdMappings;
        Dictionary<string, TypeResolver> packageIdTypeResolverMappings;

        public TypeResolverManager(IBeltaroFile beltaroFile, Store.TryResolveTypeHandler tryResolveType)
        {
            this.beltaroFile = beltaroFile ?? throw new ArgumentNullException(nameof(beltaroFile));
            this.tryResolveType = tryResolveType;

            typeNamePackageIdMappings = new Dictionary<string, string>();
            packageIdTypeResolverMappings = new Dictionary<string, TypeResolver>();
        }

        public TypeResolver GetResolver(string componentType)
        {
            // Get the type resolver for the component's package.
            if (typeNamePackageIdMappings.TryGetValue(componentType, out var packageId)
                && packageIdTypeResolverMappings.TryGetValue(packageId, out var typeResolver))
            {
                // Once the data for the component / package / type resolver has been cached
                // in the mappings, we can return it.
                return typeResolver;
            }

            // A null package id is stored as the empty string, so every unmapped component type
            // shares one resolver keyed by "".
            packageId = beltaroFile.GetPackageIdForComponentType(componentType) ?? string.Empty;
            // Add is safe here because the cache check above failed, so this component type is not
            // yet present.
            typeNamePackageIdMappings.Add(componentType, packageId);

            // Several component types can share a package, so the package may already have a
            // resolver from an earlier type.
            if (packageIdTypeResolverMappings.TryGetValue(packageId, out typeResolver))
            {
                return typeResolver;
            }

            typeResolver = new TypeResolver(packageId, tryResolveType);
            packageIdTypeResolverMappings.Add(packageId, typeResolver);

            return typeResolver;
        }
    }
}
