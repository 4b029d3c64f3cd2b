/*
 * Abstract base for parsers of the type property references in one value: it keeps the value and
 * its type reference for subclasses, which implement both lookup and update.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers
{
    internal abstract class TypePropertyReferenceParser<ValueType> : ITypePropertyReferenceParser
    {
        protected TypePropertyReferenceParser(ValueType value, ITypeReference typeReference)
        {
            Value = value;
            TypeReference = typeReference;
        }

        protected ValueType Value { get; }

        /// <summary>
        /// Null for parsers of plain values, which have no type to resolve against.
        /// </summary>
        protected ITypeReference TypeReference { get; }

        public abstract IEnumerable<TypePropertyReference> GetTypePropertyReferences();

        public abstract object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old);
    }
}
