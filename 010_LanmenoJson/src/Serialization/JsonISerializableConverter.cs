/*
 * Lets System.Text.Json round-trip types that implement ISerializable and are marked serializable.
 * Writing calls GetObjectData and emits each collected entry as a JSON property, serialized by its
 * recorded type. Reading collects each property back into a SerializationInfo, keeping nulls,
 * booleans and strings as they are and other values as JsonElement. It then calls the type's
 * (SerializationInfo, StreamingContext) constructor. A nested IFormatterConverter turns the stored
 * JsonElements and strings into whatever types that constructor asks for.
 */
using System.Buffers;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lanmeno.Json.Serialization
{
    /// <summary>
    /// JSON converter that can roundtrip <see cref="ISerializable"/> values.
    /// </summary>
    public class JsonISerializableConverter : JsonConverterFactory
    {
        /// <summary>
        /// Passed to every inner converter and placed as the additional data of each
        /// StreamingContext it creates.
        /// </summary>
        private readonly object? context;

        /// <summary>
        /// Create a new instance <see cref="JsonISerializableConverter"/>.
        /// </summary>
        /// <param name="context">Optional context parameter to pass to the serialization process.</param>
        public JsonISerializableConverter(object? context = null)
        {
            this.context = context;
        }

        /// <inheritdoc/>
        public override bool CanConvert(Type typeToConvert)
        {
            // Strings, DateTime, decimal and the primitive types have a non-Object type code and
            // are left to the built-in converters. Dictionary<,> types are excluded too, even
            // though they implement ISerializable.
            if (Type.GetTypeCode(typeToConvert) != TypeCode.Object || IsGenericDictionaryType(typeToConvert))
                return false;
            return typeof(ISerializable).IsAssignableFrom(typeToConvert) && typeToConvert.IsSerializable;
        }

        /// <inheritdoc/>
        public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            // The inner converter is generic over the target type, so it is created by reflection
            // with the stored context as its only constructor argument.
            return (JsonConverter?)Activator.CreateInstance(
                typeof(ConverterForISerializableInner<>).MakeGenericType(typeToConvert),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
                binder: null,
                args: new object?[] { context },
                culture: CultureInfo.InvariantCulture);
        }

        private static bool IsGenericDictionaryType(Type type)
        {
            // Matches only when the open generic definition is Dictionary<,> itself, e.g.
            // Dictionary<string, int>.
            return type.IsGenericType && typeof(Dictionary<,>).IsAssignableFrom(type.GetGenericTypeDefinition());
        }
    }

    internal class ConverterForISerializableInner<T> : JsonConverter<T>
    {
        private readonly object? context;

        public ConverterForISerializableInner(object? context)
        {
            this.context = context;
        }

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException("Expected an object token type.");
            // Depth of the opening brace. The loop stops at the EndObject found at this same
            // depth.
            var currentDepth = reader.CurrentDepth;
            // Values are stored as they are read. When the constructor requests another type,
            // SerializationInfo hands the value to this converter.
            var serializationInfo = new SerializationInfo(typeToConvert, new JsonFormatterConverter(options));
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString()!;
                    // Moves from the property name to its value. AddSerializationInfo leaves the
                    // reader on the value's last token, so the next Read reaches the following
                    // property or the closing brace.
                    reader.Read();
                    AddSerializationInfo(ref reader, serializationInfo, propertyName);
                }
                else if (reader.TokenType == JsonTokenType.EndObject && reader.CurrentDepth == currentDepth)
                    break;
            }
            // Finds a public or non-public constructor taking (SerializationInfo,
            // StreamingContext). A type without one makes CreateInstance throw
            // MissingMethodException.
            return (T?)Activator.CreateInstance(
                typeToConvert,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                binder: null,
                args: new object?[] { serializationInfo, new StreamingContext(default(StreamingContextStates), context) },
                culture: CultureInfo.InvariantCulture);
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Uses the runtime type, so a derived value records its own type and its own entries.
            var serializationInfo = new SerializationInfo(value!.GetType(), new FormatterConverter());
            ((ISerializable)value!).GetObjectData(serializationInfo, new StreamingContext(default(StreamingContextStates), context));
            var enumerator = serializationInfo.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                writer.WritePropertyName(entry.Name);
                // Each entry is serialized by its recorded ObjectType through the same options, so
                // nested values use the same converters.
                JsonSerializer.Serialize(writer, entry.Value, entry.ObjectType, options);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Numbers, objects and arrays take the default branch. ParseValue consumes the whole
        /// value, and Clone keeps a copy that stays usable after the document is disposed.
        /// </summary>
        private static void AddSerializationInfo(ref Utf8JsonReader reader, SerializationInfo serializationInfo, string propertyName)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    serializationInfo.AddValue(propertyName, null);
                    break;
                case JsonTokenType.True:
                case JsonTokenType.False:
                    serializationInfo.AddValue(propertyName, reader.GetBoolean());
                    break;
                case JsonTokenType.String:
                    serializationInfo.AddValue(propertyName, reader.GetString());
                    break;
                default:
                    using (var document = JsonDocument.ParseValue(ref reader))
                        serializationInfo.AddValue(propertyName, document.RootElement.Clone());
                    break;
            }
        }

        private class JsonFormatterConverter : IFormatterConverter
        {
            private readonly JsonSerializerOptions options;
            private readonly FormatterConverter converter = new FormatterConverter();

            public JsonFormatterConverter(JsonSerializerOptions options)
            {
                this.options = options;
            }

            public object Convert(object value, Type type)
            {
                // Example: a stored number 42 requested as long is written out as the bytes of 42
                // and deserialized to 42L. An object value becomes the requested class through the
                // same options.
                if (value is JsonElement element)
                {
                    var bufferWriter = new ArrayBufferWriter<byte>();
                    using (var writer = new Utf8JsonWriter(bufferWriter))
                        element.WriteTo(writer);
                    return JsonSerializer.Deserialize(bufferWriter.WrittenSpan, type, options)!;
                }
                if (value is string strValue)
                {
                    // Example: text "2" requested as int parses directly as JSON. Text "abc"
                    // requested for a type whose JSON form is a string fails as bare JSON, so it
                    // is wrapped as {"Value":"abc"} and read through a generated wrapper type.
                    return JsonPlaintextSerializer.Deserialize(strValue, type, options)!;
                }
                throw new NotSupportedException($"Cannot convert value \"{value}\" to type \"{type.FullName}\".");
            }

            public object Convert(object value, TypeCode typeCode)
            {
                throw new NotSupportedException();
            }

            public bool ToBoolean(object value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Typed getters reach these methods when the stored value has another type. A
            /// JsonElement number prints its raw text, so 7 parses as 7. Integer parses use the
            /// current culture, while floating-point and decimal parses use the invariant one.
            /// </summary>
            public byte ToByte(object value)
            {
                return byte.Parse(value.ToString()!);
            }

            public char ToChar(object value)
            {
                // Char and DateTime conversions fall back to the standard FormatterConverter.
                return converter.ToChar(value);
            }

            public DateTime ToDateTime(object value)
            {
                return converter.ToDateTime(value);
            }

            public decimal ToDecimal(object value)
            {
                return decimal.Parse(value.ToString()!, CultureInfo.InvariantCulture);
            }

            public double ToDouble(object value)
            {
                return double.Parse(value.ToString()!, CultureInfo.InvariantCulture);
            }

            public short ToInt16(object value)
            {
                return short.Parse(value.ToString()!);
            }

            public int ToInt32(object value)
            {
                return int.Parse(value.ToString()!);
            }

            public long ToInt64(object value)
            {
                return long.Parse(value.ToString()!);
            }

            public sbyte ToSByte(object value)
            {
                return sbyte.Parse(value.ToString()!);
            }

            public float ToSingle(object value)
            {
                return float.Parse(value.ToString()!, CultureInfo.InvariantCulture);
            }

            public string ToString(object value)
            {
                throw new NotSupportedException();
            }

            public ushort ToUInt16(object value)
            {
                return ushort.Parse(value.ToString()!);
            }

            public uint ToUInt32(object value)
            {
                return uint.Parse(value.ToString()!);
            }

            public ulong ToUInt64(object value)
            {
                return ulong.Parse(value.ToString()!);
            }
        }
    }
}
