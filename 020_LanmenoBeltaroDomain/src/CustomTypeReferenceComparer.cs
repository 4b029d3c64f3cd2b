using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain
{
    public class CustomTypeReferenceComparer : IEqualityComparer<CustomTypeReference>
    {
        public bool Equals(CustomTypeReference x, CustomTypeReference y)
        {
            // A null x is never equal to anything, even a null y.
            if (x == null) return false;
            return x.Equals(y);
        }

        public int GetHashCode(CustomTypeReference obj)
        {
            // A constant hash puts every item in one bucket, so lookups fall back to Equals on
            // each item.
            return 0;
        }
    }
}
