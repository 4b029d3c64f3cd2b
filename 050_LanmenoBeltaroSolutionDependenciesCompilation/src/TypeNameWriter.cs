using System.Reflection;
using System.Text;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation
{
    /// <summary>
    /// Gives the C# name of a type reference. A compiled type is named by its .NET type, a list
    /// as a List of its content type, and a generated or custom type (a type made of properties)
    /// as a class that is written once per type id into the generated code.
    /// </summary>
    internal sealed class TypeNameWriter
    {
        private readonly Dictionary<string, string> generatedClassNames = new();
        private readonly Dictionary<string, ITypeReference> generatedTypes = new();
        private readonly StringBuilder classes = new();

        /// <summary>
        /// Gets the assemblies of the compiled types named so far; the generated code must
        /// reference them.
        /// </summary>
        public HashSet<Assembly> Assemblies { get; } = new();

        /// <summary>
        /// Gets the code of the classes written for the generated types named so far.
        /// </summary>
        public string ClassesCode => classes.ToString();

        public string GetTypeName(ITypeReference typeReference)
        {
            if (typeReference == null)
                return "object";
            if (typeReference.IsList)
                return $"global::System.Collections.Generic.List<{GetTypeName(typeReference.GetEnumerableContentType())}>";
            if (typeReference.IsCompiled)
                return GetTypeName(typeReference.GetUnderlyingType());
            if (!generatedClassNames.TryGetValue(typeReference.Id, out var className))
            {
                className = "Type_" + CodeNames.GetIdentifier(typeReference.Id);
                // The name is taken before the properties are written, so a type that holds
                // itself (directly or through a list) names the class being written.
                generatedClassNames.Add(typeReference.Id, className);
                generatedTypes.Add(CodeNames.Namespace + "." + className, typeReference);
                var properties = typeReference.GetProperties()
                    .Select(p => $"        public {GetTypeName(p.TypeReference)} {CodeNames.GetIdentifier(p.Name)} {{ get; set; }}")
                    .ToList();
                classes.AppendLine($"    public sealed class {className}")
                    .AppendLine("    {")
                    .AppendLine(string.Join(Environment.NewLine, properties))
                    .AppendLine("    }");
            }
            return CodeNames.Namespace + "." + className;
        }

        /// <summary>
        /// Gets the type reference that a class written for a generated type stands for.
        /// </summary>
        public ITypeReference GetGeneratedTypeReference(string classFullName) =>
            generatedTypes.GetValueOrDefault(classFullName);

        public string GetTypeName(Type type)
        {
            Assemblies.Add(type.Assembly);
            if (type.IsArray)
                return GetTypeName(type.GetElementType()) + "[]";
            var name = "global::" + (type.IsGenericType ? type.GetGenericTypeDefinition() : type).FullName.Replace('+', '.');
            if (!type.IsGenericType)
                return name;
            return name.Substring(0, name.IndexOf('`')) + "<" + string.Join(", ", type.GetGenericArguments().Select(GetTypeName)) + ">";
        }
    }
}
