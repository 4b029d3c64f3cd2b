/*
 * Reads ITypeReference values and collapses those sharing an Id into one object for the lifetime
 * of a factory instance. The factory owns a set of loaded references and passes that same set to
 * every generic Converter it creates, so all of them deduplicate against one pool, which
 * LoadedTypeReferences later exposes. Writing through this converter throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal class JsonITypeReferenceConverterRead : JsonITypeReferenceConverter
    {
        /// <summary>
        /// Shared by every Converter this factory creates, so deduplication spans all types and
        /// nested values it reads.
        /// </summary>
        private readonly HashSet<ITypeReference> loadedTypeReferences;

        public JsonITypeReferenceConverterRead()
            => loadedTypeReferences = [];

        public IEnumerable<ITypeReference> LoadedTypeReferences => loadedTypeReferences;

        /// <summary>
        /// The set is passed as the constructor argument; Public | Instance matches the nested
        /// Converter's public constructor.
        /// </summary>
        public override JsonConverter CreateConverter(Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            => (JsonConverter)Activator.CreateInstance(
                typeof(Converter<>).MakeGenericType(typeToConvert),
                bindingAttr: BindingFlags.Public | BindingFlags.Instance,
                binder: null,
                args: new object[] { loadedTypeReferences },
                culture: null
            );

        private class Converter<InstanceType> : JsonICustomPersistenceConverter<InstanceType>
        {
            private readonly HashSet<ITypeReference> loadedTypeReferences;

            public Converter(HashSet<ITypeReference> loadedTypeReferences)
                => this.loadedTypeReferences = loadedTypeReferences;

            public override InstanceType Read(ref Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            {
                // The base read always builds a fresh instance, even when an equal Id was seen
                // before; a null token returns default before any deduplication.
                var newTypeReference = base.Read(ref reader, typeToConvert, options);
                if (newTypeReference is null) return default;

                // Return an existing type reference with the same id if one has already been loaded, otherwise register and return the new one
                var existingTypeReference = loadedTypeReferences.FirstOrDefault(t => t.Id == ((ITypeReference)newTypeReference).Id);
                // Ids are compared explicitly instead of through the set's own equality, so a
                // match means an earlier object is returned and the newly built one is dropped.
                if (existingTypeReference is not null)
                    return (InstanceType)existingTypeReference;

                // Only the first reference seen for an Id is stored and returned from then on.
                loadedTypeReferences.Add((ITypeReference)newTypeReference);
                return newTypeReference;
            }

            /// <summary>
            /// This factory is for reading only.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, InstanceType value, System.Text.Json.JsonSerializerOptions options) => throw new NotSupportedException();

            /// <summary>
            /// Throws when the concrete type was never registered under ITypeReference.
            /// </summary>
            protected override Type GetPersistedDataType(Type persistenceType)
                => InterfacePersistenceCache.GetPersistedDataType<ITypeReference>(persistenceType) ?? throw new Exception($"Type \"{persistenceType.FullName}\" is not a registered custom persistence type.");

            protected override Type GetPersistenceType(string objectIdentifier)
                => InterfacePersistenceCache.GetPersistenceType<ITypeReference>(objectIdentifier) ?? throw new Exception($"Cannot find a registered custom persistence type for identifier \"{objectIdentifier}\".");
        }
    }
}
