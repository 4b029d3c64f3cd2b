/*
 * Turns a valid custom type reference into an invalid one that keeps the same Id and qualified
 * path, and returns a reference that is already invalid as it is, so a second call returns its
 * input unchanged.
 */
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    public static class ICustomTypeReferenceExtensions
    {
        public static ICustomTypeReference MakeInvalid(this ICustomTypeReference customTypeReference)
        {
            if (customTypeReference.IsValid)
            {
                return new InvalidCustomTypeReference(customTypeReference.Id, customTypeReference.QualifiedPath);
            }
            else
            {
                return customTypeReference;
            }
        }
    }
}
