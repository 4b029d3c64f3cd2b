/*
 * Represents a list whose element type is another entry in the type graph, referenced by its key.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal class ListType : ItemType
    {
        public ListType(int typeEntryKey)
        {
            TypeEntryKey = typeEntryKey;
        }

        public int TypeEntryKey { get; }

        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false)
        {
            if (!(obj is ListType))
            {
                return false;
            }
            ListType other = obj as ListType;
            // Two lists match when their element entries compare equal under the element type's
            // own IsEqual.
            return types[TypeEntryKey].IsEqual(types[other.TypeEntryKey], propertyTypeMappings, types);
        }
    }
}
