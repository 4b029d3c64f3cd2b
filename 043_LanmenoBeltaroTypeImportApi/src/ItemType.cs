/*
 * Base of the intermediate types held in the importer's type table, compared through property
 * mappings.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    internal abstract class ItemType
    {
        public abstract bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false);
    }
}
