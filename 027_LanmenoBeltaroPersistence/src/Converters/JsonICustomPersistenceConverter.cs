/*
 * Converts values that implement a custom persistence contract to and from JSON, using reflection
 * instead of compile-time knowledge of the concrete type. On write, the value's ObjectIdentifier
 * and GetData result are emitted in one of three forms: "identifier:data" as a single string when
 * the persisted data type is string, a Type/Value object otherwise, or the bare data when the
 * identifier is null. On read, the identifier is mapped back to a concrete type through the
 * abstract GetPersistenceType. That type is then instantiated with a possibly non-public
 * constructor and filled by its PopulateFromData method. Subclasses supply only the two type
 * lookups.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Interfaces.Persistence;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal abstract class JsonICustomPersistenceConverter<InstanceType> : JsonConverter<InstanceType>
    {
        /// <summary>
        /// Maps a concrete persistence type to the CLR type its data is serialized as; a result of
        /// string makes Write choose the compact "identifier:data" string form.
        /// </summary>
        protected abstract Type GetPersistedDataType(Type persistenceType);

        /// <summary>
        /// Maps an identifier read from JSON back to the concrete type to instantiate; both read
        /// paths depend on it.
        /// </summary>
        protected abstract Type GetPersistenceType(string objectIdentifier);

        public override InstanceType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // For a concrete target class, a throwaway instance is built only to see whether it
            // carries an identifier; a non-null identifier discards it and falls through to the
            // token switch.
            if (typeToConvert.IsClass && !typeToConvert.IsAbstract)
            {
                var instance = Activator.CreateInstance(typeToConvert, nonPublic: true);
                // A null identifier means Write stored the bare data without any identifier, so
                // the JSON is read straight into the target's persisted data type.
                if (typeToConvert.GetProperty("ObjectIdentifier").GetValue(instance) is null)
                {
                    // ParseValue consumes the whole current value, which leaves the reader
                    // positioned where System.Text.Json expects after a converter's Read.
                    using var data = JsonDocument.ParseValue(ref reader);

                    PopulateAnonymousInstanceWithPersistenceData(instance, data.RootElement, typeToConvert, options);
                    return (InstanceType)instance;
                }
            }

            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                {
                    // String form, e.g. "Foo:bar", which is split on its first colon.
                    return CreateInstanceWithPersistenceData(reader.GetString(), options);
                }
                case JsonTokenType.StartObject:
                {
                    // Object form carrying Type and Value properties, as written through
                    // CustomData.
                    using var data = JsonDocument.ParseValue(ref reader);
                    
                    return CreateInstanceWithPersistenceData(data.RootElement, options);
                }
                case JsonTokenType.Null:
                {
                    return default;
                }
                default:
                {
                    // Numbers, booleans and arrays are not valid encodings of a custom persistence
                    // value.
                    throw new NotSupportedException($"Unexpected token type \"{reader.TokenType}\" encountered.");
                }
            }
        }

        public override void Write(Utf8JsonWriter writer, InstanceType value, JsonSerializerOptions options)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            var (objectIdentifier, objectValue) = GetPersistenceData(value, options);

            // The check uses the runtime type, so a subtype with string data is written as a
            // string even when InstanceType is an interface; e.g. identifier "Foo" and data "bar"
            // give "Foo:bar", and a null identifier gives just "bar".
            if (GetPersistedDataType(value.GetType()) == typeof(string))
            {
                writer.WriteStringValue(objectIdentifier is null ? objectValue as string : objectIdentifier + ':' + (objectValue as string));
            }
            else
            {
                // Non-string data is nested under Value next to the identifier in Type, which the
                // JsonElement overload of CreateInstanceWithPersistenceData reads back.
                JsonSerializer.Serialize(
                    writer,
                    objectIdentifier is null ? objectValue : new CustomData(objectIdentifier, objectValue),
                    options
                );
            }
        }

        private void PopulateAnonymousInstanceWithPersistenceData(object instance, JsonElement data, Type typeToConvert, JsonSerializerOptions options)
        {
            var objectData = DeserializeData(data, typeToConvert, options);

            PopulateInstance(instance, typeToConvert, objectData, options);
        }

        private InstanceType CreateInstanceWithPersistenceData(string data, JsonSerializerOptions options)
        {
            // Only the first colon separates, so the data may itself contain colons: "Foo:a:b"
            // gives identifier "Foo" and data "a:b".
            var objectIdentifierSeparator = data.IndexOf(':');
            if (objectIdentifierSeparator < 0)
                throw new Exception($"Invalid data string \"{data}\".");

            var objectIdentifier = data[..objectIdentifierSeparator];
            var persistenceType = GetPersistenceType(objectIdentifier);
            // The data part is handed on as the raw string, with no JSON deserialization.
            var objectData = data[(objectIdentifierSeparator + 1)..];
            
            return CreatePopulatedInstance(persistenceType, objectData, options);
        }

        private InstanceType CreateInstanceWithPersistenceData(JsonElement data, JsonSerializerOptions options)
        {
            var objectIdentifier = data.GetProperty("Type").GetString();
            var persistenceType = GetPersistenceType(objectIdentifier);
            // Value is deserialized into the data type registered for the resolved persistence
            // type before it is passed on.
            var objectData = DeserializeData(data.GetProperty("Value"), persistenceType, options);

            return CreatePopulatedInstance(persistenceType, objectData, options);
        }

        private object DeserializeData(JsonElement data, Type persistenceType, JsonSerializerOptions options)
        {
            var dataType = GetPersistedDataType(persistenceType);
            return JsonSerializer.Deserialize(data, dataType, options);
        }

        private static InstanceType CreatePopulatedInstance(Type persistenceType, object data, JsonSerializerOptions options)
        {
            // nonPublic: true allows a private or internal parameterless constructor to be used.
            var instance = Activator.CreateInstance(persistenceType, nonPublic: true);
            PopulateInstance(instance, persistenceType, data, options);
            return (InstanceType)instance;
        }

        private static void PopulateInstance(object instance, Type persistenceType, object data, JsonSerializerOptions options)
        {
            // PopulateFromData is looked up by name on the concrete type; it receives the data and
            // a Serializer bound to the same options, so nested values use the same converters.
            var populateMethod = persistenceType.GetMethod(nameof(ICustomPersistence<object>.PopulateFromData));
            try
            {
                populateMethod.Invoke(instance, new object[] { data, new Serializer(options) });
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so callers see the exception thrown by
                // PopulateFromData itself.
                throw ex.InnerException;
            }
        }

        private static (string ObjectIdentifier, object Data) GetPersistenceData(InstanceType value, JsonSerializerOptions options)
        {
            try
            {
                var instanceType = value.GetType();
                // ObjectIdentifier and GetData are read by name through reflection because
                // InstanceType need not statically implement the contract.
                var objectIdentifier = (string)instanceType.GetProperty(nameof(ICustomPersistence<object>.ObjectIdentifier)).GetValue(value);
                var data = instanceType.GetMethod(nameof(ICustomPersistence<object>.GetData)).Invoke(value, new object[] { new Serializer(options) });
                return (objectIdentifier, data);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Wrapper whose property names become the Type and Value keys of the object form.
        /// </summary>
        private record CustomData(string Type, object Value);
    }
}
