/*
 * Narrows the base converter so it turns down any type implementing ICustomPersistence<T>, leaving
 * those types to the custom persistence converters.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Json.Serialization;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal class JsonSelectiveISerializableConverter : JsonISerializableConverter
    {
        public JsonSelectiveISerializableConverter(object context) : base(context) { }

        public override bool CanConvert(Type typeToConvert) => base.CanConvert(typeToConvert) && !IsICustomPersistence(typeToConvert);

        /// <summary>
        /// Checks each implemented interface for a closed form of ICustomPersistence&lt;&gt; with
        /// any type argument.
        /// </summary>
        private static bool IsICustomPersistence(Type typeToConvert)
            => typeToConvert.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICustomPersistence<>));
    }
}
