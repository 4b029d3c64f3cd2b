/*
 * Deserializes a JsonElement into T by writing the element as UTF-8 JSON into a growable buffer,
 * then parsing those bytes with the given options.
 */
using System.Buffers;
using System.Text.Json;

namespace Lanmeno.Json
{
    public static class JsonElementExtensions
    {
        public static T? Get<T>(this JsonElement element, JsonSerializerOptions? options = null)
        {
            var bufferWriter = new ArrayBufferWriter<byte>();
            using (var writer = new Utf8JsonWriter(bufferWriter))
                element.WriteTo(writer);
            return JsonSerializer.Deserialize<T>(bufferWriter.WrittenSpan, options);
        }
    }
}
