using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Types
{
    /// <summary>
    /// A reference to a <see cref="Type"/> implemented in a compiled .NET assembly. Its id is the name the solution
    /// files store after "Compiled:": a System type of the core library by its short name ("Int64", "String"), a
    /// Beltaro type by its Beltaro name ("Beltaro.ITypeReference"), and any other type by its full name and assembly
    /// name, without version, culture or key token.
    /// </summary>
    public class CompiledTypeReference : ITypeReference, ICustomPersistence<string>
    {
        /// <summary>
        /// The Beltaro types that solution files name without their assembly.
        /// </summary>
        private static readonly Dictionary<string, string> beltaroTypeNames = new Dictionary<string, string>
        {
            ["Beltaro.ITypeReference"] = "Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference, Lanmeno.Beltaro.Interfaces.Plugin",
            ["Beltaro.IProcessReference"] = "Lanmeno.Beltaro.Interfaces.StandardComponent.IProcessReference, Lanmeno.Beltaro.Interfaces.StandardComponent",
            ["Beltaro.ProcessReference"] = "Lanmeno.Beltaro.Domain.ProcessReference, Lanmeno.Beltaro.Domain"
        };

        private static readonly Regex assemblyDetailsRegex = new Regex(@",\s*(Version|Culture|PublicKeyToken)=[^,\]]*", RegexOptions.Compiled);

        private Type type;

        /// <summary>
        /// Used by the persistence, which then populates the reference from its data.
        /// </summary>
        private CompiledTypeReference()
        {
        }

        public CompiledTypeReference(Type type)
        {
            this.type = type ?? throw new ArgumentNullException(nameof(type));
            Id = GetPersistedName(type);
        }

        public string ObjectIdentifier => "Compiled";

        public string Id { get; private set; }

        /// <summary>
        /// The name of the type without namespace or assembly; taken from the id when the type cannot be loaded.
        /// </summary>
        public string Name => type != null ? type.Name : Id.Split(',')[0].Split('.').Last();

        public bool IsResource => false;

        public bool IsCompiled => true;

        /// <summary>
        /// A string is not taken as an enumerable of characters.
        /// </summary>
        public bool IsEnumerable => type != null && type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        public bool IsList => false;

        public bool IsGenerated => false;

        public bool IsGenericType => type != null && type.IsGenericType;

        /// <summary>
        /// Whether the type could be loaded.
        /// </summary>
        public bool IsValid => type != null;

        /// <summary>
        /// The element type of an array, or the item type of a generic enumerable (object for a non-generic one).
        /// </summary>
        public ITypeReference GetEnumerableContentType()
        {
            if (!IsEnumerable)
                return null;

            if (type.IsArray)
                return new CompiledTypeReference(type.GetElementType());

            var enumerableInterface = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return new CompiledTypeReference(enumerableInterface != null ? enumerableInterface.GetGenericArguments()[0] : typeof(object));
        }

        public ITypeReference GetGenericTypeDefinition()
        {
            return IsGenericType ? new CompiledTypeReference(type.GetGenericTypeDefinition()) : null;
        }

        /// <summary>
        /// The first type argument of a generic type.
        /// </summary>
        public ITypeReference GetGenericArgument()
        {
            return IsGenericType ? new CompiledTypeReference(type.GetGenericArguments()[0]) : null;
        }

        /// <summary>
        /// The generic type definition made with the compiled type of the given reference as its type argument.
        /// </summary>
        public ITypeReference MakeGeneric(ITypeReference typeArgument)
        {
            return new CompiledTypeReference(type.MakeGenericType(typeArgument.GetUnderlyingType()));
        }

        public Type GetUnderlyingType()
        {
            return type;
        }

        /// <summary>
        /// The public instance properties of the type, without indexers.
        /// </summary>
        public IEnumerable<ITypeProperty> GetProperties()
        {
            if (type == null)
                return Enumerable.Empty<ITypeProperty>();

            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(ToTypeProperty)
                .ToList();
        }

        public ITypeProperty GetProperty(string name)
        {
            return GetProperties().FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Two compiled references are equal when they name the same type.
        /// </summary>
        public bool Equals(ITypeReference other)
        {
            return other is CompiledTypeReference compiledTypeReference && compiledTypeReference.Id == Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ITypeReference);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public string GetData(ISerializer serializer)
        {
            return Id;
        }

        /// <summary>
        /// A name that does not load leaves the reference without a type, so it reads back as not valid.
        /// </summary>
        public void PopulateFromData(string data, ISerializer serializer)
        {
            Id = data;
            if (beltaroTypeNames.TryGetValue(data, out var assemblyQualifiedName))
                type = serializer.ToType(assemblyQualifiedName);
            else if (data.Contains(','))
                type = serializer.ToType(data);
            else
                type = Type.GetType("System." + data, throwOnError: false);
        }

        private static string GetPersistedName(Type type)
        {
            if (type.Namespace == "System" && type.Assembly == typeof(object).Assembly && !type.IsGenericType && !type.IsNested)
                return type.Name;

            var assemblyQualifiedName = assemblyDetailsRegex.Replace(type.AssemblyQualifiedName, string.Empty);
            var beltaroName = beltaroTypeNames.FirstOrDefault(n => n.Value == assemblyQualifiedName).Key;
            return beltaroName ?? assemblyQualifiedName;
        }

        private static ITypeProperty ToTypeProperty(PropertyInfo property)
        {
            var canRead = property.GetGetMethod() != null;
            var canWrite = property.GetSetMethod() != null;
            var access = canRead && canWrite ? AccessType.ReadWrite : canRead ? AccessType.Read : AccessType.Write;
            return new TypeProperty(property.Name, property.Name, new CompiledTypeReference(property.PropertyType), access);
        }
    }
}
