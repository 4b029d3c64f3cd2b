using System;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Persistence.Helpers
{
    /// <summary>
    /// Maps the component type of a function or service to the name stored in its file and back.
    /// </summary>
    internal static class ComponentHelpers
    {
        public static string GetTypeNameToPersist(Component component, PluginManager pluginManager)
            => PersistenceHelpers.GetNameToPersist(component.GetComponentType());

        /// <summary>
        /// Plugin assemblies live in their own load contexts, so a stored name is looked up in the
        /// plugins in use first, then as a loadable type name, then through the plugins' type name
        /// resolvers. Throws when none finds it.
        /// </summary>
        public static Type GetType(string typeName, PluginManager pluginManager)
        {
            var nameToLoad = PersistenceHelpers.GetNameToLoad(typeName);

            var type = FindPluginType(nameToLoad, pluginManager) ?? Type.GetType(nameToLoad, throwOnError: false);
            if (type == null && pluginManager.TryGetResolvedTypeName(nameToLoad, out var resolvedTypeName))
                type = FindPluginType(resolvedTypeName, pluginManager) ?? Type.GetType(resolvedTypeName, throwOnError: false);

            return type ?? throw new Exception($"Cannot find type \"{typeName}\".");
        }

        private static Type FindPluginType(string assemblyQualifiedName, PluginManager pluginManager)
        {
            // "Namespace.Type, Assembly": the type name ends at the first comma outside generic
            // argument brackets.
            var depth = 0;
            var separator = -1;
            for (var i = 0; i < assemblyQualifiedName.Length && separator < 0; i++)
            {
                switch (assemblyQualifiedName[i])
                {
                    case '[': depth++; break;
                    case ']': depth--; break;
                    case ',' when depth == 0: separator = i; break;
                }
            }
            if (separator < 0)
                return null;

            var fullName = assemblyQualifiedName[..separator].Trim();
            var assemblyName = assemblyQualifiedName[(separator + 1)..].Split(',')[0].Trim();

            return pluginManager.Plugins
                .Where(p => p.Assembly?.GetName().Name == assemblyName)
                .Select(p => p.Assembly.GetType(fullName, throwOnError: false))
                .FirstOrDefault(t => t != null);
        }
    }
}
