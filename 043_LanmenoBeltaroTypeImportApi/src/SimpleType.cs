/*
 * Wraps a CLR Type. Two simple types are equal when they wrap the same System.Type, and the
 * mappings and the deep flag are not used.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    class SimpleType : ItemType
    {
        public SimpleType(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false)
        {
            return (obj as SimpleType)?.Type == Type;
        }
    }
}
