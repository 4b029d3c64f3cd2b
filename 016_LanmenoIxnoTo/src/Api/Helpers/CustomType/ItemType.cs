/*
 * Describes the intermediate type graph that the converters build before any CustomType exists.
 * SimpleType wraps a CLR type, ListType points at its element by key into the shared types
 * dictionary, and ComplexType holds named properties whose TypeMapping keys resolve through
 * propertyTypeMappings into that same dictionary. Equality walks this indirection, so once
 * mappings are redirected, types that were distinct can compare equal. ItemTypeComparer adapts
 * IsEqual for LINQ grouping.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType
{
    internal abstract class ItemType
    {
        public abstract bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false);
    }

    internal class SimpleType : ItemType
    {
        public SimpleType(System.Type type)
        {
            Type = type;
        }

        public System.Type Type { get; }

        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false)
        {
            // A null or non-SimpleType argument gives null on the left, so the result is false;
            // otherwise the wrapped CLR types are compared.
            return (obj as SimpleType)?.Type == Type;
        }
    }

    internal class ListType : ItemType
    {
        public ListType(int typeEntryKey)
        {
            TypeEntryKey = typeEntryKey;
        }

        public int TypeEntryKey { get; }

        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false)
        {
            // Both element types are looked up by key in types and compared, but fullEqual is not
            // passed on, so the nested comparison is shallow.
            return obj is ListType && types[TypeEntryKey].IsEqual(types[(obj as ListType).TypeEntryKey], propertyTypeMappings, types);
        }
    }

    internal class ComplexType : ItemType
    {
        public ComplexType(string name)
        {
            Name = name;
            Properties = new List<ComplexTypeProperty>();
        }

        public string Name { get; set; }
        public int? BaseTypeMapping { get; set; }
        public List<ComplexTypeProperty> Properties { get; }

        /// <summary>
        /// ThreadStatic gives each thread its own set, and a field initializer would run on only
        /// one thread, so the set is created lazily on first use. Tuples compare their items with
        /// default equality, which for these classes is reference equality.
        /// </summary>
        [System.ThreadStatic]
        private static HashSet<System.Tuple<ItemType, ItemType>> pairsInProgress;

        private static bool PropertyTypesEqual(ItemType a, ItemType b, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types)
        {
            // A pair already under comparison further up is assumed equal, so recursive types end.
            pairsInProgress = pairsInProgress ?? new HashSet<System.Tuple<ItemType, ItemType>>();
            var pair = System.Tuple.Create(a, b);
            if (!pairsInProgress.Add(pair))
            {
                return true;
            }
            try
            {
                return a.IsEqual(b, propertyTypeMappings, types);
            }
            finally
            {
                // Removing the pair in finally keeps the set balanced even if a comparison throws,
                // so the next top-level comparison starts with an empty set.
                pairsInProgress.Remove(pair);
            }
        }

        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool deepEqual = false)
        {
            if (!(obj is ComplexType))
            {
                return false;
            }
            var complexType2 = obj as ComplexType;
            if (Properties.Count != complexType2.Properties.Count)
            {
                return false;
            }
            foreach (var p in Properties)
            {
                // Properties are matched by name, not by position, so declaration order does not
                // affect equality.
                var p2 = complexType2.Properties.FirstOrDefault(prop => prop.Name == p.Name);
                if (p2 == null)
                {
                    return false;
                }
                // Identical mapping keys are equal without any lookup; otherwise both keys are
                // resolved through propertyTypeMappings to type entries and compared recursively,
                // always without deepEqual.
                if (p.TypeMapping != p2.TypeMapping && !PropertyTypesEqual(types[propertyTypeMappings[p.TypeMapping]], types[propertyTypeMappings[p2.TypeMapping]], propertyTypeMappings, types))
                {
                    return false;
                }
            }
            if (deepEqual)
            {
                // Deep equality also requires the same name and base type key, so types with the
                // same shape but different names stay apart.
                return Name == complexType2.Name && BaseTypeMapping == complexType2.BaseTypeMapping;
            }
            return true;
        }
    }

    internal class ComplexTypeProperty
    {
        public ComplexTypeProperty(string name, int typeMapping)
        {
            Name = name;
            TypeMapping = typeMapping;
        }

        public string Name { get; }
        public int TypeMapping { get; }
    }

    internal class ItemTypeComparer : IEqualityComparer<ItemType>
    {
        private readonly Dictionary<int, int> propertyTypeMappings;
        private readonly Dictionary<int, ItemType> types;
        private readonly bool deepEqual;

        public ItemTypeComparer(Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool deepEqual = false)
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
            // A constant hash puts every item in one bucket, so grouping decides by Equals alone,
            // at the cost of pairwise comparisons.
            return 1; //We really want to use the base Equals method
        }
    }
}
