/*
 * Interface converter for ITypeDefinition that registers no assembly itself.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal class JsonITypeDefinitionConverter : JsonInterfaceConverter<ITypeDefinition>
    {
    }
}
