using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Resolves the names that generated code uses for referenced types, and collects the
    /// generated and custom types that need a class of their own in that code.
    /// </summary>
    public class TypeResolver
    {
        /// <summary>
        /// The namespace of the classes made for collected types; null leaves their names unqualified.
        /// </summary>
        private readonly string customTypesNamespace;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeResolver"/> class
        /// </summary>
        /// <param name="customTypesNamespace">The namespace of the classes made for collected types, or null.</param>
        public TypeResolver(string customTypesNamespace)
        {
            this.customTypesNamespace = customTypesNamespace;
        }

        /// <summary>
        /// Gets the name of the parameter that receives the function context.
        /// </summary>
        public string ContextParamName => ParameterDeclaration.FunctionContext.ParameterName;

        /// <summary>
        /// Gets the name of the out parameter that receives the execution path results.
        /// </summary>
        public string ExecutionPathOutParamName => ParameterDeclaration.ExecutionPath.ParameterName;

        /// <summary>
        /// Gets the types collected so far, keyed on the name of the class made for each.
        /// </summary>
        public IDictionary<string, ITypeReference> TypeReferencesCollected { get; } = new Dictionary<string, ITypeReference>();

        /// <summary>
        /// Gets the type of the given value, or null for a null value.
        /// </summary>
        /// <param name="value">The value whose type is wanted.</param>
        public virtual ITypeReference GetTypeReference(object value)
        {
            return value == null ? null : TypeReference.Create(value.GetType());
        }

        /// <summary>
        /// Gets the name of the type in the form that CodeDOM and <see cref="Type.GetType(string)"/> read:
        /// the assembly-qualified name of a compiled type, or the class name of a collected type.
        /// </summary>
        /// <param name="typeReference">The type whose name is wanted.</param>
        public string GetTypeName(ITypeReference typeReference)
        {
            if (typeReference == null)
                throw new ArgumentNullException(nameof(typeReference));

            var type = GetCompiledType(typeReference);
            if (type != null)
                return type.AssemblyQualifiedName;

            // A list of a type that is not compiled gets the generic name with the element's
            // class name, which CodeDOM turns into List<Element>.
            if (typeReference.IsList)
                return $"{typeof(List<>).FullName}[{GetTypeName(typeReference.GetEnumerableContentType())}]";

            return GetClassName(typeReference);
        }

        /// <summary>
        /// Gets the name of the type as it is written in C# source, for example
        /// "System.Collections.Generic.List&lt;System.String&gt;".
        /// </summary>
        /// <param name="typeReference">The type whose name is wanted.</param>
        public string GetCodeTypeName(ITypeReference typeReference)
        {
            if (typeReference == null)
                throw new ArgumentNullException(nameof(typeReference));

            var type = GetCompiledType(typeReference);
            if (type != null)
                return GetCodeTypeName(type);

            if (typeReference.IsList)
                return $"{typeof(List<>).Namespace}.List<{GetCodeTypeName(typeReference.GetEnumerableContentType())}>";

            return GetClassName(typeReference);
        }

        /// <summary>
        /// Records a type that needs a class of its own in the generated code.
        /// </summary>
        /// <param name="className">The name of the class to make for the type.</param>
        /// <param name="typeReference">The type.</param>
        protected virtual void AddTypeReference(string className, ITypeReference typeReference)
        {
            TypeReferencesCollected.Add(className, typeReference);
        }

        /// <summary>
        /// Called each time a compiled type is resolved, so that a derived resolver can reference its assembly.
        /// </summary>
        /// <param name="type">The resolved type.</param>
        protected virtual void OnCompiledTypeResolved(Type type)
        {
        }

        /// <summary>
        /// Returns the CLR type of a compiled type or of a list of compiled types, or null.
        /// </summary>
        private Type GetCompiledType(ITypeReference typeReference)
        {
            Type type = null;
            if (typeReference.IsCompiled)
            {
                type = typeReference.GetUnderlyingType();
                if (type == null)
                    throw new Exception($"Cannot resolve type [{typeReference.Id}].");
            }
            else if (typeReference.IsList)
            {
                var elementType = GetCompiledType(typeReference.GetEnumerableContentType());
                if (elementType != null)
                    type = typeof(List<>).MakeGenericType(elementType);
            }

            if (type != null)
                OnCompiledTypeResolved(type);
            return type;
        }

        /// <summary>
        /// Returns the name of the class made for a generated or custom type, collecting the type
        /// the first time it is met.
        /// </summary>
        private string GetClassName(ITypeReference typeReference)
        {
            var className = TypeReferencesCollected.FirstOrDefault(entry => entry.Value.Id == typeReference.Id).Key;
            if (className == null)
            {
                // A generated type's id lists its properties, so it gets a numbered name instead;
                // a custom type is named after its id.
                className = typeReference.IsGenerated
                    ? "GeneratedType" + (TypeReferencesCollected.Count(entry => entry.Value.IsGenerated) + 1)
                    : SyntaxHelpers.CreateValidIdentifier(typeReference.Id);
                AddTypeReference(className, typeReference);
            }
            return string.IsNullOrEmpty(customTypesNamespace) ? className : customTypesNamespace + "." + className;
        }

        /// <summary>
        /// Returns the C# source name of a CLR type, with generic arguments, arrays and nested types written as C# does.
        /// </summary>
        private static string GetCodeTypeName(Type type)
        {
            if (type.IsArray)
                return GetCodeTypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            if (type.IsGenericParameter)
                return type.Name;

            var name = type.IsNested ? GetCodeTypeName(type.DeclaringType) + "." + type.Name : type.Namespace + "." + type.Name;
            if (!type.IsGenericType)
                return name;

            // The arity suffix ("`1") is dropped; arguments that belong to the declaring type are
            // not repeated on a nested type.
            var tick = name.LastIndexOf('`');
            if (tick > name.LastIndexOf('.'))
                name = name.Substring(0, tick);
            var ownArguments = type.GetGenericArguments().Skip(type.IsNested ? type.DeclaringType.GetGenericArguments().Length : 0).ToArray();
            return ownArguments.Length == 0 ? name : name + "<" + string.Join(", ", ownArguments.Select(GetCodeTypeName)) + ">";
        }
    }
}
