/*
 * Resolves a type name to a Type. A name with a ConversionMaps mapping is found in an already
 * loaded assembly named by the mapping, optionally renamed by that assembly's ITypeResolver and
 * wrapped in List<>. Any other name goes to Type.GetType, which throws ArgumentException when not
 * found.
 */
using System;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Helpers
{
    public static class TypeHelpers
    {
        public static Type GetType(string typeName)
        {
            return ConversionMaps.HasTypeMapping(typeName)
                       ? GetMappedType(typeName)
                       : Type.GetType(typeName) ?? throw new ArgumentException("Could not locate the type [" + typeName + "]");
        }

        private static Type GetMappedType(string typeName)
        {
            var typeInfo = ConversionMaps.GetTypeInfo(typeName);
            // Only assemblies already loaded in the current AppDomain are searched, matched by
            // simple name.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == typeInfo.AssemblyName)
                           ?? throw new Exception("Cannot load assembly for type \"" + typeName + "\".");
            var actualTypeName = GetActualTypeName(typeInfo.TypeName, ref assembly);
            var type = assembly.GetType(actualTypeName, true);
            return typeInfo.WrapInList ? typeof(System.Collections.Generic.List<>).MakeGenericType(type) : type;
        }

        internal static string GetActualTypeName(string typeName, ref Assembly assembly)
        {
            // SingleOrDefault throws when more than one exported class implements ITypeResolver;
            // with none, the name passes through unchanged.
            var typeResolver = assembly.GetExportedTypes()
                              .SingleOrDefault(t => t.IsClass && t.IsAssignableTo(typeof(ITypeResolver)));
            if (typeResolver == null) return typeName;
            
            var typeResolverObject = (ITypeResolver)Activator.CreateInstance(typeResolver);
            var fullTypeName = typeName + ", " + assembly.FullName;
            if (!typeResolverObject.TryGetResolvedTypeName(fullTypeName, out var resolvedFullTypeName)) return typeName;

            // The resolved name must hold a type and an assembly separated by a comma, e.g. "X.Y,
            // Other". When Other differs from the current assembly, the ref assembly is switched
            // so the caller looks the type up there.
            var fullTypeNameTokens = resolvedFullTypeName.Split(',', StringSplitOptions.TrimEntries);
            
            var resolvedTypeName = fullTypeNameTokens[0];
            var resolvedAssemblyName = fullTypeNameTokens[1];
            
            if (resolvedAssemblyName != assembly.GetName().Name)
            {
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == resolvedAssemblyName)
                           ?? throw new Exception("Cannot load assembly for type \"" + typeName + "\".");
            }

            return resolvedTypeName;
        }
    }
}
