/*
 * Reads and writes a Beltaro 5 property value as a JSON object with the keys "$type", Value,
 * IsCSharpExpression, IsJsonExpression and IsTypeReference. Reading parses the whole object and
 * takes each key only when present, keeping Value as raw JSON; writing always emits every key.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Beltaro5.Data;

namespace Lanmeno.Beltaro.Convert.Api.Converters
{
    /// <summary>
    /// Reads a Beltaro 5 property value. The loader writes the value's stored type name as "$type"
    /// beside the value; the value itself is kept as JSON to be read once its type is known.
    /// </summary>
    public class JsonPropertyDataValueConverter : JsonConverter<PropertyDataValue>
    {
        private const string ValueTypePropertyName = "$type";

        public override PropertyDataValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Checked first: a null token would give a root that is not an object, and
            // TryGetProperty throws on such a root.
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            var value = new PropertyDataValue();
            // A missing key leaves that member at its default.
            if (root.TryGetProperty(ValueTypePropertyName, out var valueType))
                value.ValueType = valueType.GetString();
            if (root.TryGetProperty(nameof(PropertyDataValue.Value), out var valueElement))
                value.Value = valueElement.Clone();
            if (root.TryGetProperty(nameof(PropertyDataValue.IsCSharpExpression), out var isCSharpExpression))
                value.IsCSharpExpression = isCSharpExpression.GetBoolean();
            if (root.TryGetProperty(nameof(PropertyDataValue.IsJsonExpression), out var isJsonExpression))
                value.IsJsonExpression = isJsonExpression.GetBoolean();
            if (root.TryGetProperty(nameof(PropertyDataValue.IsTypeReference), out var isTypeReference))
                value.IsTypeReference = isTypeReference.GetBoolean();
            return value;
        }

        public override void Write(Utf8JsonWriter writer, PropertyDataValue value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString(ValueTypePropertyName, value.ValueType);
            writer.WritePropertyName(nameof(PropertyDataValue.Value));
            // When Value holds the element stored by Read, the serializer writes it back as the
            // same JSON.
            JsonSerializer.Serialize(writer, value.Value, options);
            writer.WriteBoolean(nameof(PropertyDataValue.IsCSharpExpression), value.IsCSharpExpression);
            writer.WriteBoolean(nameof(PropertyDataValue.IsJsonExpression), value.IsJsonExpression);
            writer.WriteBoolean(nameof(PropertyDataValue.IsTypeReference), value.IsTypeReference);
            writer.WriteEndObject();
        }
    }
}
