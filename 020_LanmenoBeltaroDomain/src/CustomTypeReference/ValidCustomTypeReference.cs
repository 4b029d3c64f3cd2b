/*
 * Custom type reference for a resolved custom type, carrying its ID, display name, qualified path
 * and a list of its properties. When it is built from a CustomType, each property whose type
 * TryGetEnumerableCustomTypeReference recognizes is rebuilt from the solution's current custom
 * types. One shared dictionary of references already created lets self-referencing or mutually
 * referencing types reuse an instance instead of recursing without end. Persistence writes only
 * the ID; the name, path and properties are filled in later from an extended CustomTypeDefinition.
 */
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Persistence;
using T57 = Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.CustomTypeReference
{
    public partial class ValidCustomTypeReference :
        CustomTypeReferenceBase,
        ICustomPersistence<string>,
        IExtendedCustomPersistenceReader<CustomTypeDefinition>
    {
        public ValidCustomTypeReference()
        {
            properties = new List<T57.ITypeProperty>();
        }

        public ValidCustomTypeReference(string id, string name, IEnumerable<T57.ITypeProperty> properties, string qualifiedPath)
        {
            Id = id;
            Name = name;
            this.properties = properties.ToList();
            QualifiedPath = qualifiedPath;
        }

        /// <summary>
        /// The solution's custom types are read lazily, only when a property needs refreshing. A
        /// component with no solution gives a null list.
        /// </summary>
        public ValidCustomTypeReference(CustomType customType) : this(customType, new Lazy<IEnumerable<CustomType>>(() => customType.GetSolution()?.AllCustomTypes), new Dictionary<string, ICustomTypeReference>()) { }

        private ValidCustomTypeReference(CustomType customType, Lazy<IEnumerable<CustomType>> allCustomTypes, Dictionary<string, ICustomTypeReference> createdCustomTypeReferences)
        {
            Id = customType.Id;
            Name = GetFullName(customType.QualifiedPath);
            QualifiedPath = customType.QualifiedPath;
            // Registered before the properties are walked, so a property that points back at this
            // type, directly or through other types, gets this same instance.
            createdCustomTypeReferences.Add(customType.Id, this);
            var typeProperties = new List<ImmutableTypeProperty>();
            foreach (var property in customType.Properties)
            {
                T57.ITypeReference propertyReference = property.TypeReference;
                if (CustomTypeReferenceHelpers.TryGetEnumerableCustomTypeReference(propertyReference, out ICustomTypeReference enumerableCustomTypeReference, out int depth))
                {
                    propertyReference = RefreshCustomTypeReference(enumerableCustomTypeReference, allCustomTypes, createdCustomTypeReferences);
                    // The refreshed element type is wrapped again to the same enumerable depth it
                    // had.
                    propertyReference = propertyReference.CreateEnumerable(depth);
                }
                typeProperties.Add(new ImmutableTypeProperty(property.Id, property.Name, propertyReference, T57.AccessType.ReadWrite));
            }
            this.properties = typeProperties;
        }

        private static ICustomTypeReference RefreshCustomTypeReference(ICustomTypeReference customTypeReference, Lazy<IEnumerable<CustomType>> allCustomTypes, Dictionary<string, ICustomTypeReference> createdCustomTypeReferences)
        {
            if (createdCustomTypeReferences.TryGetValue(customTypeReference.Id, out ICustomTypeReference createdCustomTypeReference))
            {
                return createdCustomTypeReference;
            }
            var customType = allCustomTypes.Value?.FirstOrDefault(ct => ct.Id == customTypeReference.Id);
            if (customType != null)
            {
                ICustomTypeReference newCustomTypeReference = new ValidCustomTypeReference(customType, allCustomTypes, createdCustomTypeReferences);
                return newCustomTypeReference;
            }
            // Without a solution, or with no custom type matching the ID, the original reference
            // is kept.
            return customTypeReference;
        }

        public override bool IsValid => true;

        public override string ObjectIdentifier => "Custom";

        /// <summary>
        /// Internal property used for serialization only. Get/Sets the properties collection of the custom type.
        /// </summary>
        [DataMember(Name = "Properties")]
        internal IEnumerable<T57.ITypeProperty> Properties_UsedForSerializationOnly
        {
            get { return properties; }
            set { properties = value; }
        }

        public override IEnumerable<T57.ITypeProperty> GetProperties() => properties;

        /// <summary>
        /// Returns this when the ID already matches; otherwise it copies name, properties and path
        /// under the new ID.
        /// </summary>
        public ICustomTypeReference WithId(string id) => Id == id ? this : new ValidCustomTypeReference(id, Name, properties, QualifiedPath);

        public string GetData(ISerializer serializer)
        {
            return Id;
        }

        public void PopulateFromData(string data, ISerializer serializer)
        {
            // Only the ID is restored here; PopulateFromExtendedData supplies the rest.
            Id = data;
        }

        public void PopulateFromExtendedData(CustomTypeDefinition data, ISerializer serializer)
        {
            Name = GetFullName(data.QualifiedPath);
            properties = data.Properties.ToList();
            QualifiedPath = data.QualifiedPath;
        }
    }
}
