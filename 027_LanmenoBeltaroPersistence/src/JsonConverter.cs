using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Provides a base class for FMS converters, which need the .NET types that represent data stored in BELTARO
    /// solutions (<see cref="CompiledTypeReference"/> and <see cref="ImmutablePropertyData"/>) to be
    /// serialized with the correct plugin version.
    /// </summary>
    abstract class PluginVersionJsonConverter : JsonConverter
    {
        /// <summary>
        /// Set only while WriteObject runs, so CanConvert refuses the target type during that call;
        /// the instance is shared through the static Instance fields, so this flag is shared too.
        /// </summary>
        private bool isWriting;

        /// <summary>
        /// Gets the type of object that this converter targets.
        /// </summary>
        protected abstract Type TargetType { get; }

        /// <summary>
        /// Gets a value indicating whether this JsonConverter can read JSON.
        /// </summary>
        /// <value>Always returns <c>false</c>.</value>
        public override bool CanRead { get { return false; } }
        /// <summary>
        /// Gets a value indicating whether this JsonConverter can write JSON.
        /// </summary>
        /// <value>Always returns <c>true</c>.</value>
        public override bool CanWrite { get { return true; } }

        /// <summary>
        /// Overridden in derived classes to serialize an object.
        /// </summary>
        protected abstract void WriteObject(JsonWriter writer, object value, JsonSerializer serializer);

        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">The object type to be converted.</param>
        /// <returns><c>true</c> if objectType is the object type that this converter targets, and we are not currently writing JSON; otherwise <c>false</c>.</returns>
        public override bool CanConvert(Type objectType)
        {
            // Returning false while writing lets JToken.FromObject in WriteObject use the default
            // contract for the same type instead of re-entering this converter without end.
            return !isWriting && objectType == TargetType;
        }

        /// <summary>
        /// Serializes the specified <paramref name="value"/> to a JSON string, in which the object refers to the correct
        /// version of the BELTARO common assembly.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The finally block clears the flag even if WriteObject throws, otherwise this
            // converter would stay disabled for every later object.
            try
            {
                isWriting = true;
                WriteObject(writer, value, serializer);
            }
            finally
            {
                isWriting = false;
            }
        }

        /// <summary>
        /// Reading not supported.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Unreachable through the serializer, because CanRead is false and Json.NET then reads
            // with its default logic.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Rewrites the "id" of a type reference so that it names the lowest compatible common assembly
    /// instead of the running one.
    /// </summary>
    class CompiledTypeReferenceJsonConverter: PluginVersionJsonConverter
    {
        protected override Type TargetType {  get { return typeof(CompiledTypeReference); } }

        private CompiledTypeReferenceJsonConverter()
        {

        }
        protected override void WriteObject(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The object is first serialized normally, while CanConvert returns false, so only the
            // finished JSON is edited and the type's own serialization rules still apply.
            var jObject = JToken.FromObject(value, serializer) as JObject; 
            var property = jObject.Property("id");
            var id = property.Value.ToString();
            // Only ids that end with the full current assembly name are rewritten; any other
            // assembly or version passes through unchanged.
            if (id.EndsWith(PluginVersionHelper.CurrentCommonAssemblyName))
            {
                // Replace swaps every occurrence, not only the trailing one, which matters if the
                // assembly name also appears earlier in the id.
                id = id.Replace(PluginVersionHelper.CurrentCommonAssemblyName, PluginVersionHelper.LowestCompatibleCommonAssemblyName);
                property.Value = new JValue(id);
            }
            jObject.WriteTo(writer);
        }

        public static CompiledTypeReferenceJsonConverter Instance = new CompiledTypeReferenceJsonConverter();
    }
    /// <summary>
    /// Same rewrite as for type references, but applied to the "valuetype" property of property
    /// data.
    /// </summary>
    class ImmutablePropertyDataJsonConverter : PluginVersionJsonConverter
    {
        protected override Type TargetType { get { return typeof(ImmutablePropertyData); } }

        private ImmutablePropertyDataJsonConverter()
        {
            
        }

        protected override void WriteObject(JsonWriter writer, object value, JsonSerializer serializer)
        {

            var jObject = JToken.FromObject(value, serializer) as JObject;
            // A missing "valuetype" property, or a null result from the cast, throws here; the
            // JSON is assumed to always carry this key.
            var property = jObject.Property("valuetype");
            var id = property.Value.ToString();
            if (id.EndsWith(PluginVersionHelper.CurrentCommonAssemblyName))
            {
                id = id.Replace(PluginVersionHelper.CurrentCommonAssemblyName, PluginVersionHelper.LowestCompatibleCommonAssemblyName);
                property.Value = new JValue(id);
            }
            jObject.WriteTo(writer);
        }

        public static ImmutablePropertyDataJsonConverter Instance = new ImmutablePropertyDataJsonConverter();

    }
}
