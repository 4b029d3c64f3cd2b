/*
 * Factory for an interface and its registered concrete implementations, built on the custom
 * persistence converter. CanConvert accepts interfaces assignable to InterfaceType, and concrete
 * types registered for InterfaceType in InterfacePersistenceCache. CreateConverter closes a nested
 * Converter over the requested type. That Converter resolves identifiers and data types from the
 * cache entries kept under InterfaceType. Registration through RegisterTypes must happen before
 * those lookups can succeed.
 */
using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal abstract class JsonInterfaceConverter<InterfaceType> : JsonConverterFactory
    {
        public JsonInterfaceConverter()
        {
            // InterfaceType is checked at construction, so a non-interface type argument fails
            // when the factory is created.
            if (!typeof(InterfaceType).IsInterface)
                throw new NotSupportedException("Only interface types are supported.");
        }

        public override bool CanConvert(Type typeToConvert)
            => typeToConvert.IsInterface ? typeof(InterfaceType).IsAssignableFrom(typeToConvert) : InterfacePersistenceCache.ContainsPersistenceType<InterfaceType>(typeToConvert);

        public override JsonConverter CreateConverter(Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            => (JsonConverter)Activator.CreateInstance(
                typeof(Converter<>).MakeGenericType(typeof(InterfaceType), typeToConvert),
                BindingFlags.Public | BindingFlags.Instance,
                binder: null,
                args: null,
                culture: null
            );

        /// <summary>
        /// Adds the assembly's implementations to the cache under InterfaceType; the derived
        /// converters call this from their static constructors.
        /// </summary>
        public static void RegisterTypes(Assembly assembly) => InterfacePersistenceCache.RegisterTypes<InterfaceType>(assembly);

        private class Converter<InstanceType> : JsonICustomPersistenceConverter<InstanceType>
        {
            protected override Type GetPersistedDataType(Type persistenceType)
                => InterfacePersistenceCache.GetPersistedDataType<InterfaceType>(persistenceType) ?? throw new Exception($"Type \"{persistenceType.FullName}\" is not a registered custom persistence type.");

            protected override Type GetPersistenceType(string objectIdentifier)
                => InterfacePersistenceCache.GetPersistenceType<InterfaceType>(objectIdentifier) ?? throw new Exception($"Cannot find a registered custom persistence type for identifier \"{objectIdentifier}\".");
        }
    }
}
