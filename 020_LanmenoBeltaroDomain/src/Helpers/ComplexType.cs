/*
 * Models an object type in the intermediate type graph by its name, an optional base type key and
 * its named properties. IsEqual compares two such types structurally, resolving each property's
 * mapping id through the shared mapping and type dictionaries and recursing into the property
 * types. A per-thread set of pairs in progress stops that recursion on cycles.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain.Helpers
{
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

        // Mapping id pairs whose comparison is in progress on this thread; a pair met again is
        // assumed equal so that self-referencing types terminate.
        [System.ThreadStatic]
        private static HashSet<KeyValuePair<int, int>> pendingMappingPairs;

        /// <summary>
        /// Properties are matched by name regardless of order, and identical mapping ids need no
        /// further check. Names and base types are compared only when deepEqual is set.
        /// </summary>
        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool deepEqual = false)
        {
            if (!(obj is ComplexType))
            {
                return false;
            }

            ComplexType other = obj as ComplexType;
            if (Properties.Count != other.Properties.Count)
            {
                return false;
            }

            foreach (var property in Properties)
            {
                var otherProperty = other.Properties.FirstOrDefault(p => p.Name == property.Name);
                if (otherProperty == null)
                {
                    return false;
                }

                if (property.TypeMapping != otherProperty.TypeMapping)
                {
                    var pair = new KeyValuePair<int, int>(property.TypeMapping, otherProperty.TypeMapping);
                    if (pendingMappingPairs == null)
                    {
                        pendingMappingPairs = new HashSet<KeyValuePair<int, int>>();
                    }

                    // Add fails when this pair is already being compared higher up the stack, so
                    // the pair counts as equal.
                    if (pendingMappingPairs.Add(pair))
                    {
                        bool equal;
                        try
                        {
                            equal = types[propertyTypeMappings[property.TypeMapping]].IsEqual(types[propertyTypeMappings[otherProperty.TypeMapping]], propertyTypeMappings, types);
                        }
                        finally
                        {
                            // The pair is removed even when the nested comparison throws, so a
                            // failure does not leave stale pairs in the set.
                            pendingMappingPairs.Remove(pair);
                        }

                        if (!equal)
                        {
                            return false;
                        }
                    }
                }
            }

            return deepEqual
                ? Name == other.Name && BaseTypeMapping == other.BaseTypeMapping
                : true;
        }
    }
}
