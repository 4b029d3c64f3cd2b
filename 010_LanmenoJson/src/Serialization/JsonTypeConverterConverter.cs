/*
 * Maps types that carry a TypeConverterAttribute, including one inherited from a base type, to
 * JSON strings. Writing asks the type's TypeConverter for a string, and reading turns the string
 * back through ConvertFromString.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel;

namespace Lanmeno.Json.Serialization
{
    /// <summary>
    /// JSON converter that supports any class that has been given the
    /// <see cref="TypeConverterAttribute"/>.
    /// </summary>
    public class JsonTypeConverterConverter : JsonConverterFactory
    {
        /// <inheritdoc/>
        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert.GetCustomAttributes(true).OfType<TypeConverterAttribute>().Any();
        }

        /// <inheritdoc/>
        public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            // One generic converter is built by reflection for each target type.
            return (JsonConverter?)Activator.CreateInstance(typeof(JsonTypeConverterConverter<>).MakeGenericType(typeToConvert));
        }
    }

    internal class JsonTypeConverterConverter<T> : JsonConverter<T>
    {
        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var converter = TypeDescriptor.GetConverter(typeToConvert);
            // GetString returns null for a JSON null token, which gives default(T). Other
            // non-string tokens make it throw InvalidOperationException.
            var text = reader.GetString();
            if (text is not null)
                return (T)converter.ConvertFromString(text)!;
            return default;
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            // The converter is looked up from the runtime instance, so a derived type's own
            // converter is used.
            string text = TypeDescriptor.GetConverter(value).ConvertToString(value)!;
            writer.WriteStringValue(text);
        }
    }
}
