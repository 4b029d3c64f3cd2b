using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    /// <summary>
    /// Never converts anything. It only carries an ITypeResolver inside
    /// JsonSerializerOptions.Converters, where Serializer.ToType looks it up.
    /// </summary>
    internal class JsonITypeResolverConverter : JsonConverterFactory
    {
        public ITypeResolver TypeResolver { get; set; }

        /// <summary>
        /// Returning false keeps the serializer from ever selecting it for a type.
        /// </summary>
        public override bool CanConvert(Type typeToConvert) => false;

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) => throw new NotSupportedException();
    }
}
