/*
 * Holds a resolved custom type as a snapshot of its id, display name, qualified path and property
 * list. Building from a CustomType walks its properties. Each one whose type is a custom type
 * reference, bare or enumerable, is rebuilt from the solution's custom types. A dictionary keyed
 * by custom type id is shared by the whole walk and returns the instance already under
 * construction, so self- or mutually-referencing types form a cycle of objects instead of endless
 * recursion. Persistence stores only the id, and the extended data fills in name, properties and
 * path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.CustomTypeReference
{
    /// <summary>
    /// Represents a valid custom type reference.
    /// </summary>
    public class ValidCustomTypeReference : CustomTypeReferenceBase, ICustomPersistence<string>, IExtendedCustomPersistenceReader<CustomTypeDefinition>
    {
        private IEnumerable<ITypeProperty> properties;

        public ValidCustomTypeReference()
        {
            properties = new List<ITypeProperty>();
        }

        public ValidCustomTypeReference(string id, string name, IEnumerable<ITypeProperty> properties, string qualifiedPath)
        {
            Id = id;
            Name = name;
            // ToList materialises the given sequence once, so GetProperties does not re-enumerate
            // a lazy source.
            this.properties = properties.ToList();
			QualifiedPath = qualifiedPath;
        }

        public ValidCustomTypeReference(CustomType customType)
            : this(customType, new Lazy<IEnumerable<CustomType>>(() => customType.GetSolution()?.AllCustomTypes), new Dictionary<string, ICustomTypeReference>())
        {
        }

        private ValidCustomTypeReference(CustomType customType, Lazy<IEnumerable<CustomType>> allCustomTypes, Dictionary<string, ICustomTypeReference> createdCustomTypeReferences)
        {
            Id = customType.Id;
            Name = GetFullName(customType.QualifiedPath);
            QualifiedPath = customType.QualifiedPath;
            // Registering this before the property loop lets a property pointing back to this type
            // receive this same instance; registering it afterwards would recurse without end.
            createdCustomTypeReferences.Add(customType.Id, this);
            var properties = new List<ImmutableTypeProperty>();
            foreach (var property in customType.Properties)
            {
                var propertyTypeReference = property.TypeReference;
                if (propertyTypeReference.TryGetEnumerableCustomTypeReference(out ICustomTypeReference customTypeReference, out var enumerableDepth))
                {
                    // The unwrapped custom type reference is refreshed, then wrapped again to the
                    // same depth by CreateEnumerable.
                    propertyTypeReference = RefreshCustomTypeReference(customTypeReference, allCustomTypes, createdCustomTypeReferences);
                    propertyTypeReference = propertyTypeReference.CreateEnumerable(enumerableDepth);
                }
                // Every copy is ReadWrite; the source property's access is not carried over.
                properties.Add(new ImmutableTypeProperty(property.Id, property.Name, propertyTypeReference, Interfaces.Plugin.Types.AccessType.ReadWrite));
            }
            this.properties = properties;
        }

        public override bool IsValid => true;
        public override string ObjectIdentifier => "Custom";

        [DataMember(Name = "Properties")]
        internal IEnumerable<ITypeProperty> Properties_UsedForSerializationOnly
        {
            get => properties;
            set => properties = value;
        }

		public override IEnumerable<ITypeProperty> GetProperties()
        {
            return properties;
        }

        public ICustomTypeReference WithId(string id)
        {
            return Id == id ? this : new ValidCustomTypeReference(id, Name, properties, QualifiedPath);
        }

        public string GetData(ISerializer serializer)
        {
            return Id;
        }

        /// <summary>
        /// Only Id is restored here; name, path and the empty property list from the parameterless
        /// constructor stay until PopulateFromExtendedData runs.
        /// </summary>
        public void PopulateFromData(string data, ISerializer serializer)
        {
            Id = data;
        }

        public void PopulateFromExtendedData(CustomTypeDefinition data, ISerializer serializer)
		{
            Name = GetFullName(data.QualifiedPath);
            properties = data.Properties.ToList();
            QualifiedPath = data.QualifiedPath;
        }

        private static ICustomTypeReference RefreshCustomTypeReference(
            ICustomTypeReference customTypeReference,
            Lazy<IEnumerable<CustomType>> allCustomTypes,
            Dictionary<string, ICustomTypeReference> createdCustomTypeReferences)
        {
            if (createdCustomTypeReferences.TryGetValue(customTypeReference.Id, out ICustomTypeReference createdCustomTypeReference))
                return createdCustomTypeReference;
            else
            {
                // A cache miss searches the solution by id. A found type recurses through the
                // private constructor with the same Lazy and dictionary; otherwise the reference
                // is returned unchanged.
                var customType = allCustomTypes.Value?.FirstOrDefault(ct => ct.Id == customTypeReference.Id);
                if (customType != null)
                    return new ValidCustomTypeReference(customType, allCustomTypes, createdCustomTypeReferences);
                else
                    return customTypeReference;
            }
        }
    }
}
