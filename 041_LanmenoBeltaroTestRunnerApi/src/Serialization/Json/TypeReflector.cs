/*
 * Holds the property name Newtonsoft.Json writes type names under.
 */
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Serialization.Json
{
    public static class TypeReflector
    {
        public static readonly string typePropertyName = "$type";
    }
}
