using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    /// <summary>
    /// Writes ITypeReference values through the shared custom persistence logic and records each
    /// value written. Each generic Converter created by the factory receives the factory's one set.
    /// After serializing, SavedTypeReferences therefore lists every reference emitted, until Reset
    /// clears it. Reading through this converter throws.
    /// </summary>
    internal class JsonITypeReferenceConverterWrite : JsonITypeReferenceConverter
    {
        /// <summary>
        /// Shared by all created Converters; a reference added twice stays a single entry as far as
        /// the set's equality allows.
        /// </summary>
        private readonly HashSet<ITypeReference> savedTypeReferences;

        public JsonITypeReferenceConverterWrite()
            => savedTypeReferences = [];

        public IEnumerable<ITypeReference> SavedTypeReferences => savedTypeReferences;

        /// <summary>
        /// Clears the recorded references so the next serialization collects only its own.
        /// </summary>
        public void Reset() => savedTypeReferences.Clear();

        public override JsonConverter CreateConverter(Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            => (JsonConverter)Activator.CreateInstance(
                typeof(Converter<>).MakeGenericType(typeToConvert),
                bindingAttr: BindingFlags.Public | BindingFlags.Instance,
                binder: null,
                args: new object[] { savedTypeReferences },
                culture: null
            );

        private class Converter<InstanceType> : JsonICustomPersistenceConverter<InstanceType>
        {
            private readonly HashSet<ITypeReference> savedTypeReferences;

            public Converter(HashSet<ITypeReference> savedTypeReferences)
                => this.savedTypeReferences = savedTypeReferences;

            /// <summary>
            /// This factory is for writing only.
            /// </summary>
            public override InstanceType Read(ref Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options) => throw new NotSupportedException();

            public override void Write(Utf8JsonWriter writer, InstanceType value, System.Text.Json.JsonSerializerOptions options)
            {
                // Recording happens after the base write, so a value whose write throws is not
                // added.
                base.Write(writer, value, options);

                savedTypeReferences.Add((ITypeReference)value);
            }

            protected override Type GetPersistedDataType(Type persistenceType)
                => InterfacePersistenceCache.GetPersistedDataType<ITypeReference>(persistenceType) ?? throw new Exception($"Type \"{persistenceType.FullName}\" is not a registered custom persistence type.");

            protected override Type GetPersistenceType(string objectIdentifier)
                => InterfacePersistenceCache.GetPersistenceType<ITypeReference>(objectIdentifier) ?? throw new Exception($"Cannot find a registered custom persistence type for identifier \"{objectIdentifier}\".");
        }
    }
}
