/*
 * Collects the plugins that supply a type reference and every type reachable from it, through list
 * content types and property types, recursively. The public entry point builds a type-to-plugin
 * lookup once. The private recursion then walks the type graph, sharing one set of visited ids and
 * one result set.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.DragDrop.Extensions
{
    internal static class TypeReferenceExtensions
    {
        public static IEnumerable<PluginDescriptor> GetRequiredPlugins(this ITypeReference typeReference, IEnumerable<TypeItemDescriptor> installedTypes)
        {
            // With no type or no installed types, an empty sequence is returned and no lookup is
            // built.
            if (typeReference == null || !installedTypes.Any())
                return Enumerable.Empty<PluginDescriptor>();

            var installedTypesLookup = GetInstalledTypesLookup(installedTypes);

            var requiredPlugins = new HashSet<PluginDescriptor>();
            GetRequiredPlugins(typeReference, installedTypesLookup, new HashSet<string>(), requiredPlugins);
            return requiredPlugins;
        }

        private static void GetRequiredPlugins(ITypeReference typeReference, 
            Dictionary<ITypeReference, PluginDescriptor> installedTypesLookup, HashSet<string> processedTypeReferences, HashSet<PluginDescriptor> requiredPlugins)
        {
            // Visited types are tracked by Id, so a type that refers back to itself or to an
            // earlier type ends the walk instead of recursing forever.
            if (typeReference == null || processedTypeReferences.Contains(typeReference.Id))
                return;

            processedTypeReferences.Add(typeReference.Id);

            if (installedTypesLookup.TryGetValue(typeReference, out PluginDescriptor plugin))
                requiredPlugins.Add(plugin);

            if (typeReference.IsList)
                GetRequiredPlugins(typeReference.GetEnumerableContentType(), installedTypesLookup, processedTypeReferences, requiredPlugins);

            foreach (var typeProperty in typeReference.GetProperties())
            {
                GetRequiredPlugins(typeProperty.TypeReference, installedTypesLookup, processedTypeReferences, requiredPlugins);
            }
        }

        private static Dictionary<ITypeReference, PluginDescriptor> GetInstalledTypesLookup(IEnumerable<TypeItemDescriptor> installedTypes)
        {
            // When several installed types share an equal type reference, only the first one's
            // plugin in input order is kept, so ToDictionary never meets a duplicate key.
            return installedTypes.Select(t => (plugin: t.Plugin, typeReference: t.TypeReference))
                   .GroupBy(pair => pair.typeReference)
                   .ToDictionary(g => g.Key, g => g.Select(pair => pair.plugin).First());
        }
    }
}
