/*
 * Looks up system functions from the resolved ISystemFunctionInfoRegistry, either by CLR type or
 * by type reference. A type reference is first turned into a CLR type, and results for a type are
 * sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    public static class SystemFunctionHelpers
    {
        #region Public Methods

        public static IEnumerable<Type> GetSystemFunctionTypes()
        {
            // The registry is fetched from Resolver on every call rather than held in a field.
            var systemFunctionInfoRegistry = Resolver.Get<ISystemFunctionInfoRegistry>();
            return systemFunctionInfoRegistry.GetSystemFunctionTypes();
        }

        /// <summary>
        /// Gets a list of available system functions for the specified type.
        /// </summary>
        /// <param name="validType">Valid type.</param>
        /// <returns>List of available system functions.</returns>
        public static IEnumerable<SystemFunctionInfo> GetSystemFunctionsForType(Type validType, bool resolveNullable = false)
        {
            var systemFunctionInfoRegistry = Resolver.Get<ISystemFunctionInfoRegistry>();
            return systemFunctionInfoRegistry.GetSystemFunctionsForType(validType, resolveNullable).OrderBy(f=>f.Name);
        }

        public static IEnumerable<SystemFunctionInfo> GetSystemFunctionsForTypeReference(ITypeReference typeReference, bool resolveNullable = false)
        {
            // When no CLR type can be derived, null is passed on to the registry.
            var systemType = GetSystemType(typeReference);
            return GetSystemFunctionsForType(systemType, resolveNullable);
        }
        #endregion

        private static Type GetSystemType(ITypeReference typeReference)
        {
            if (typeReference == null)
                return null;

            if (typeReference.IsCompiled)
                return typeReference.GetUnderlyingType();

            // Example: an uncompiled list whose content type is compiled with underlying type int
            // maps to List<int>. A list with uncompiled content, or any other uncompiled type,
            // gives null.
            if (typeReference.IsList)
            {
                //If the list contents are compiled, we just get a list of the type directly.
            
                var serializableListContentType = typeReference.GetEnumerableContentType(); 
            
                if (serializableListContentType.IsCompiled)
                    return typeof(List<>).MakeGenericType(serializableListContentType.GetUnderlyingType());
            }

            return null;
        }
    }
}
