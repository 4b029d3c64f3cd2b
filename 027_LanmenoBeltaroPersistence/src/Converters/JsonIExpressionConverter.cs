/*
 * Interface converter for IExpression whose static constructor registers the implementing types
 * found in IExpression's own assembly.
 */
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    internal class JsonIExpressionConverter : JsonInterfaceConverter<IExpression>
    {
        static JsonIExpressionConverter() => RegisterTypes(typeof(IExpression).Assembly);
    }
}
