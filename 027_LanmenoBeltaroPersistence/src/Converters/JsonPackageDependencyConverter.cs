/*
 * Stores a PackageDependency as one JSON string joining Id and Version with ", ", e.g. Id "A" and
 * Version "1.0" become "A, 1.0".
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Persistence.Model;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal sealed class JsonPackageDependencyConverter : JsonConverter<PackageDependency>
    {
        private const string Separator = ", ";

        public override PackageDependency Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Only the first two segments are used; a string without the separator leaves
            // segments[1] out of range.
            var segments = reader.GetString().Split(Separator);

            return new PackageDependency(segments[0], segments[1]);
        }

        public override void Write(Utf8JsonWriter writer, PackageDependency value, JsonSerializerOptions options)
            => writer.WriteStringValue(value.Id + Separator + value.Version);
    }
}
