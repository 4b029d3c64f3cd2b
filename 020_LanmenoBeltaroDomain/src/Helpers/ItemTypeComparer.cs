/*
 * Adapts ItemType.IsEqual to IEqualityComparer, so LINQ grouping can compare types within the
 * shared type graph and mappings.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal class ItemTypeComparer : IEqualityComparer<ItemType>
    {
        public ItemTypeComparer(Dictionary<int, int> propertyTypeMappings,
                                Dictionary<int, ItemType> types,
                                bool deepEqual = false)
        {
            this.propertyTypeMappings = propertyTypeMappings;
            this.types = types;
            this.deepEqual = deepEqual;
        }

        public bool Equals(ItemType x, ItemType y)
        {
            return x.IsEqual(y, propertyTypeMappings, types, deepEqual);
        }

        public int GetHashCode(ItemType obj)
        {
            // A constant hash puts every type in one bucket, so GroupBy decides membership by
            // Equals alone.
            return 1;
        }

        private Dictionary<int, int> propertyTypeMappings;

        private Dictionary<int, ItemType> types;

        private readonly bool deepEqual;
    }
}
