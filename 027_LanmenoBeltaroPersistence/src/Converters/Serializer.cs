/*
 * Implementation of ISerializer that is passed to PopulateFromData and GetData, bound to the
 * serializer options of the ongoing operation. Type names go through PersistenceHelpers in both
 * directions. When a name cannot be loaded directly, ToType falls back to the resolver carried by
 * a JsonITypeResolverConverter in the options. Object conversion reuses the same options, so
 * nested values use the same converters.
 */
using System;
using System.Linq;
using System.Text.Json;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Persistence.Helpers;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal class Serializer : ISerializer
    {
        private readonly JsonSerializerOptions options;

        public Serializer(JsonSerializerOptions options) => this.options = options;
        
        public string FromType(Type type) => type == null ? null : PersistenceHelpers.GetNameToPersist(type);

        public Type ToType(string typeName)
        {
            // Null or empty names give null without any lookup.
            if (string.IsNullOrEmpty(typeName))
                return null;

            var type = Type.GetType(PersistenceHelpers.GetNameToLoad(typeName), throwOnError: false);
            if (type == null)
            {
                // The resolver is found by scanning the options' converters, so it works only when
                // a JsonITypeResolverConverter was added to them.
                var typeResolver = options.Converters.OfType<JsonITypeResolverConverter>().FirstOrDefault();
                if (typeResolver is not null && typeResolver.TypeResolver.TryGetResolvedTypeName(PersistenceHelpers.GetNameToLoad(typeName), out var resolvedTypeName))
                    type = Type.GetType(resolvedTypeName, throwOnError: false);
            }
            return type;
        }

        public string FromObject(object item)
        {
            // A serialized string such as "\"abc\"" comes back as abc, while objects and arrays
            // come back as their raw JSON text.
            static string RemoveQuotes(string value)
            {
                using var doc = JsonDocument.Parse(value);
                return doc.RootElement.ToString();
            }

            if (item is null) return null;

            return RemoveQuotes(JsonSerializer.Serialize(item, options));
        }

        public T ToObject<T>(string data)
        {
            // Null input gives default(T) without calling the deserializer.
            if (data == null) return default;

            return Json.JsonPlaintextSerializer.Deserialize<T>(data, options);
        }
    }
}
