using System.Runtime.CompilerServices;
using System.Text.Json;
using Lanmeno.Json.Helpers;

namespace Lanmeno.Json
{
    public static class JsonPlaintextSerializer
    {
        public static object? Deserialize(string json, Type returnType, JsonSerializerOptions? options = null)
        {
            try
            {
                // Every call tries the direct parse first, so valid JSON is never wrapped.
                return JsonSerializer.Deserialize(json, returnType, options);
            }
            catch (JsonException)
            {
                // it failed as it is not valid json so use the dynamic wrapper
            }
            // Reached after a JsonException from the direct attempt.
            return DeserializeWithWrapper(json, returnType, options);
        }

        public static TValue? Deserialize<TValue>(string json, JsonSerializerOptions? options = null)
        {
            // don't have to check for correct type as we are casting from object
            return (TValue?)Deserialize(json, typeof(TValue), options);
        }

        private static object? DeserializeWithWrapper(string json, Type returnType, JsonSerializerOptions? options)
        {
            // The cache is a plain Dictionary, so every access to it is done under a lock.
            Type wrapperType;
            lock (dynamicWrapperTypes)
            {
                if (!dynamicWrapperTypes.ContainsKey(returnType))
                {
                    // create new type as not already made
                    var type = EmitHelpers.CreateWrapperType("Value", returnType);
                    dynamicWrapperTypes.Add(returnType, type);
                }
                wrapperType = dynamicWrapperTypes[returnType];
            }
            // Wraps the raw text as a JSON string property, e.g. hello becomes {"Value":"hello"},
            // so converters for the target type see a string token.
            var wrapped = JsonSerializer.Serialize(new Wrapper() { Value = json }, (JsonSerializerOptions?)null);

            // Deserializing into the emitted type applies the target type's converters to the
            // Value property.
            var result = JsonSerializer.Deserialize(wrapped, wrapperType, options);
            var property = wrapperType?.GetProperty("Value");
            return property?.GetValue(result);
        }

        private static readonly Dictionary<Type, Type> dynamicWrapperTypes = new();

        private class Wrapper
        {
            public string? Value { get; set; }
        }
    }
}
