/*
 * Describes a list by the types key of its element type. Two lists are equal when their element
 * types are equal in a non-deep comparison; the fullEqual flag is ignored.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    class ListType : ItemType
    {
        public ListType(int typeEntryKey)
        {
            TypeEntryKey = typeEntryKey;
        }

        public int TypeEntryKey { get; }

        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false)
        {
            return obj is ListType arrayType && types[TypeEntryKey].IsEqual(types[arrayType.TypeEntryKey], propertyTypeMappings, types, false);
        }
    }
}
