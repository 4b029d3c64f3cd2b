/*
 * Serializable shape of a custom type: an Id, a Name and an array of properties, each with its own
 * Id, Name and ITypeReference type.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class CustomType
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public CustomTypeProperty[] Properties { get; init; }
    }

    [System.Serializable]
    internal sealed class CustomTypeProperty
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public ITypeReference Type { get; init; }
    }
}
