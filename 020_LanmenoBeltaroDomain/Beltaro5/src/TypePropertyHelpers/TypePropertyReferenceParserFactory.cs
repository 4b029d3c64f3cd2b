/*
 * Picks how to find and rename the type property references in a stored value: an expression with
 * a known type gives its own parser, and any other value gets one that finds none.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers
{
    /// <summary>
    /// Gives the parser for the property references in a value: an expression parses its own;
    /// a plain value holds none.
    /// </summary>
    public class TypePropertyReferenceParserFactory
    {
        public static TypePropertyReferenceParserFactory Instance { get; } = new TypePropertyReferenceParserFactory();

        public ITypePropertyReferenceParser GetTypePropertyReferenceParser(object value, ITypeReference typeReference)
        {
            // A null type sends even an expression to the empty parser, as does any non-expression
            // value, null included.
            return value is IExpression expression && typeReference != null
                ? expression.GetTypePropertyReferenceParser(typeReference)
                : new NoTypePropertyReferenceParser(value);
        }

        private class NoTypePropertyReferenceParser : TypePropertyReferenceParser<object>
        {
            public NoTypePropertyReferenceParser(object value) : base(value, null) { }

            public override IEnumerable<TypePropertyReference> GetTypePropertyReferences() => Enumerable.Empty<TypePropertyReference>();

            /// <summary>
            /// With nothing to rename, the update returns the held value as it is, so callers can
            /// assign the result back.
            /// </summary>
            public override object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old) => Value;
        }
    }
}
