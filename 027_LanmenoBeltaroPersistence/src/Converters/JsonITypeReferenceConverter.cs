/*
 * Common base of the ITypeReference read and write converters; its static constructor registers
 * the types from the assembly that defines ICustomTypeReference.
 */
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal abstract class JsonITypeReferenceConverter : JsonInterfaceConverter<ITypeReference>
    {
        static JsonITypeReferenceConverter() => RegisterTypes(typeof(ICustomTypeReference).Assembly);
    }
}
