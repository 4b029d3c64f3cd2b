/*
 * Fallback parser for values that have no type structure to inspect. It reports no type property
 * references, and both update and remove throw NotSupportedException instead of returning a value.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers;

internal class SimpleTypePropertyReferenceParser : ITypePropertyReferenceParser
{
    public IEnumerable<TypePropertyReference> GetTypePropertyReferences()
    {
        return Enumerable.Empty<TypePropertyReference>();
    }
        
    public object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old)
    {
        throw new NotSupportedException();
    }
        
    public object RemoveTypePropertyReference(TypePropertyReference propertyToRemove)
    {
        throw new NotSupportedException();
    }
}
