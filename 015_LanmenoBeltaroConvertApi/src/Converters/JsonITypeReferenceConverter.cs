/*
 * Lets System.Text.Json read a stored Beltaro 5 type straight into a current type reference: the
 * JSON is read as the old type, then converted with the factory and the maps of custom types and
 * processes. Only reading works; writing throws.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Convert.Api.Extensions;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Converters
{
    /// <summary>
    /// Reads a Beltaro 5 type held inside a property value as a type reference of the current
    /// version.
    /// </summary>
    public class JsonITypeReferenceConverter : JsonConverter<ITypeReference>
    {
        private readonly ITypeReferenceFactory typeReferenceFactory;
        /// <summary>
        /// Both maps are keyed by Beltaro 5 id, so a type that names a custom type or process
        /// resolves to the object already made for it.
        /// </summary>
        private readonly IReadOnlyDictionary<string, CustomType> customTypeMap;
        private readonly IReadOnlyDictionary<string, ProcessBase> processMap;

        public JsonITypeReferenceConverter(ITypeReferenceFactory typeReferenceFactory,
            IReadOnlyDictionary<string, CustomType> customTypeMap, IReadOnlyDictionary<string, ProcessBase> processMap)
        {
            this.typeReferenceFactory = typeReferenceFactory;
            this.customTypeMap = customTypeMap;
            this.processMap = processMap;
        }

        public override ITypeReference Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => JsonSerializer.Deserialize<Beltaro5.Data.TypeReference>(ref reader)
                .Convert(typeReferenceFactory, customTypeMap, processMap);

        public override void Write(Utf8JsonWriter writer, ITypeReference value, JsonSerializerOptions options)
            => throw new NotSupportedException();
    }
}
