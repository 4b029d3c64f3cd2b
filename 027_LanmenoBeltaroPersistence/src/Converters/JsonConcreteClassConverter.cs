using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    /// <summary>
    /// Converts a concrete class that implements ICustomPersistence and is used as a declared type
    /// of its own, not through one of the interfaces the other converters handle.
    /// </summary>
    internal class JsonConcreteClassConverter : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
            => typeToConvert.IsClass && !typeToConvert.IsAbstract && InterfacePersistenceCache.GetPersistedDataType(typeToConvert) != null;

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
            => (JsonConverter)Activator.CreateInstance(
                typeof(Converter<>).MakeGenericType(typeToConvert),
                BindingFlags.Public | BindingFlags.Instance,
                binder: null,
                args: null,
                culture: null
            );

        private class Converter<InstanceType> : JsonICustomPersistenceConverter<InstanceType>
        {
            protected override Type GetPersistedDataType(Type persistenceType)
                => InterfacePersistenceCache.GetPersistedDataType(persistenceType) ?? throw new Exception($"Type \"{persistenceType.FullName}\" is not a custom persistence type.");

            /// <summary>
            /// The declared class is the only type this converter creates, whatever identifier it
            /// was stored under.
            /// </summary>
            protected override Type GetPersistenceType(string objectIdentifier) => typeof(InstanceType);
        }
    }
}
