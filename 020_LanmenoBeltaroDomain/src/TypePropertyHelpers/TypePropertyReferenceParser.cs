/*
 * Base class for parsers that work on a raw value of type ValueType together with the type
 * reference describing it. Both are fixed at construction, and subclasses implement the three
 * operations against them.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers;

internal abstract class TypePropertyReferenceParser<ValueType> : ITypePropertyReferenceParser
{
    protected ValueType Value { get; }
    protected ITypeReference TypeReference { get; }
    protected TypePropertyReferenceParser(ValueType value, ITypeReference typeReference)
    {
        Value = value;
        TypeReference = typeReference;
    }

    public abstract IEnumerable<TypePropertyReference> GetTypePropertyReferences();

    public abstract object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old);

    public abstract object RemoveTypePropertyReference(TypePropertyReference propertyToRemove);
}
