using System;
using System.Reflection;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Resolves the type names that a solution file of this version holds. The file names the
    /// domain's types by the domain's assembly, Lanmeno.Beltaro.Domain, which here is this
    /// assembly (the current version's domain has the same name).
    /// </summary>
    public static class DomainTypes
    {
        public const string AssemblyName = "Lanmeno.Beltaro.Domain";

        /// <summary>
        /// Gets the domain type of the given name when the assembly is the domain's; otherwise null.
        /// </summary>
        public static Type GetDomainType(string assemblyName, string typeName)
        {
            return assemblyName != null && new AssemblyName(assemblyName).Name == AssemblyName
                ? typeof(DomainTypes).Assembly.GetType(typeName, false)
                : null;
        }

        /// <summary>
        /// Gets the assembly-qualified name of a type as a solution file names it: a domain type by
        /// the domain's assembly.
        /// </summary>
        public static string GetAssemblyQualifiedName(Type type)
        {
            return type.Assembly == typeof(DomainTypes).Assembly ? type.FullName + ", " + AssemblyName : type.AssemblyQualifiedName;
        }

        /// <summary>
        /// Gets the type of an assembly-qualified name: a domain type, a loaded type, or the type
        /// that the <see cref="ITypeResolver"/> of the streaming context maps the name to.
        /// </summary>
        public static Type Resolve(string assemblyQualifiedName, StreamingContext context)
        {
            var comma = IndexOfAssemblySeparator(assemblyQualifiedName);
            var type = comma < 0 ? null : GetDomainType(assemblyQualifiedName.Substring(comma + 1).Trim(), assemblyQualifiedName.Substring(0, comma).Trim());

            type = type ?? Type.GetType(assemblyQualifiedName, false);
            if (type == null && context.Context is ITypeResolver resolver && resolver.TryGetResolvedTypeName(assemblyQualifiedName, out var resolvedTypeName))
                type = Type.GetType(resolvedTypeName, false);

            return type ?? throw new Exception($"Cannot create type from {assemblyQualifiedName}.");
        }

        /// <summary>
        /// The comma that ends the type name, outside the brackets of generic arguments.
        /// </summary>
        private static int IndexOfAssemblySeparator(string assemblyQualifiedName)
        {
            var depth = 0;
            for (int i = 0; i < assemblyQualifiedName.Length; i++)
            {
                switch (assemblyQualifiedName[i])
                {
                    case '[': depth++; break;
                    case ']': depth--; break;
                    case ',' when depth == 0: return i;
                }
            }

            return -1;
        }
    }
}
