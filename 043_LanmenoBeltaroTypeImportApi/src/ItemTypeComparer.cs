/*
 * Wraps ItemType.IsEqual in an IEqualityComparer, so collections and LINQ can compare item types
 * using fixed mapping tables and a fixed deep flag.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    class ItemTypeComparer : IEqualityComparer<ItemType>
    {
        readonly Dictionary<int, int> propertyTypeMappings;
        readonly Dictionary<int, ItemType> types;
        readonly bool deepEqual;

        public ItemTypeComparer(Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool deepEqual = false)
        {
            this.propertyTypeMappings = propertyTypeMappings;
            this.types = types;
            this.deepEqual = deepEqual;
        }

        public bool Equals(ItemType x, ItemType y)
        {
            if (x is null)
                return y is null;

            return y != null && x.IsEqual(y, propertyTypeMappings, types, deepEqual);
        }

        /// <summary>
        /// Every item gets the same hash, so all items share one bucket and Equals decides every
        /// case.
        /// </summary>
        public int GetHashCode(ItemType obj) => 1;
    }
}
