/*
 * Chooses a parser for a value by checking in this order. No type reference gives the simple
 * parser, and a valid JSON string gives the JSON parser. An expression gives whatever its own
 * GetTypePropertyReferenceParser returns. Anything else, including a string that is not valid
 * JSON, gives the simple parser.
 */
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers
{
    public static class TypePropertyReferenceParserFactory
    {
        public static ITypePropertyReferenceParser GetTypePropertyReferenceParser(this object value, ITypeReference typeReference)
        {
            if (typeReference is null)
            {
                return new SimpleTypePropertyReferenceParser();
            }
            if (value is string jsonString && JsonHelpers.IsValidJson(jsonString))
            {
                return new JsonTypePropertyReferenceParser(jsonString, typeReference);
            }

            if (value is IExpression expression)
            {
                return expression.GetTypePropertyReferenceParser(typeReference);
            }

            return new SimpleTypePropertyReferenceParser();
        }
    }
}
