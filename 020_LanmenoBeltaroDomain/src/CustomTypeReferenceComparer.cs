/*
 * Compares custom type references by their own Equals. Every reference hashes to 0, so hash-based
 * collections resolve all entries through Equals.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Domain.CustomTypeReference;

namespace Lanmeno.Beltaro.Domain
{
    public class ICustomTypeReferenceComparer : IEqualityComparer<ICustomTypeReference>
    {
        public bool Equals(ICustomTypeReference x, ICustomTypeReference y)
        {
            // A null first argument always gives false, even when the second is also null.
            if (x == null) return false;
            return x.Equals(y);
        }

        public int GetHashCode(ICustomTypeReference obj)
        {
            return 0;
        }
    }
}
