using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Types
{
    /// <summary>
    /// A reference to a list of items of another referenced type. It is a type Beltaro makes (generated), not a
    /// compiled one, so the list layers around a custom or generated type can be looked through. Persisted as its
    /// item type's persisted text, so a list of strings is stored as "List:Compiled:String".
    /// </summary>
    public class ListTypeReference : ITypeReference, ICustomPersistence<string>
    {
        private ITypeReference enumerableType;

        /// <summary>
        /// Used by the persistence, which then populates the reference from its data.
        /// </summary>
        private ListTypeReference()
        {
        }

        public ListTypeReference(ITypeReference enumerableType)
        {
            this.enumerableType = enumerableType ?? throw new ArgumentNullException(nameof(enumerableType));
        }

        public string ObjectIdentifier => "List";

        /// <summary>
        /// Taken from the item type each time, so a list of a type whose id is read later still names it.
        /// </summary>
        public string Id => "List<" + enumerableType.Id + ">";

        public string Name => "List<" + enumerableType.Name + ">";

        public bool IsResource => false;

        public bool IsCompiled => false;

        public bool IsEnumerable => true;

        public bool IsList => true;

        public bool IsGenerated => true;

        public bool IsGenericType => false;

        public bool IsValid => enumerableType.IsValid;

        public ITypeReference GetEnumerableContentType()
        {
            return enumerableType;
        }

        public ITypeReference GetGenericTypeDefinition()
        {
            return null;
        }

        public ITypeReference GetGenericArgument()
        {
            return null;
        }

        public ITypeReference MakeGeneric(ITypeReference typeArgument)
        {
            return null;
        }

        public Type GetUnderlyingType()
        {
            return null;
        }

        /// <summary>
        /// A list has no properties of its own.
        /// </summary>
        public IEnumerable<ITypeProperty> GetProperties()
        {
            return Enumerable.Empty<ITypeProperty>();
        }

        public ITypeProperty GetProperty(string name)
        {
            return null;
        }

        /// <summary>
        /// Two lists are equal when their item types are equal.
        /// </summary>
        public bool Equals(ITypeReference other)
        {
            return other is ListTypeReference listTypeReference && Equals(enumerableType, listTypeReference.enumerableType);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ITypeReference);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(nameof(ListTypeReference), enumerableType);
        }

        public string GetData(ISerializer serializer)
        {
            return serializer.FromObject(enumerableType);
        }

        public void PopulateFromData(string data, ISerializer serializer)
        {
            enumerableType = serializer.ToObject<ITypeReference>(data);
        }
    }
}
