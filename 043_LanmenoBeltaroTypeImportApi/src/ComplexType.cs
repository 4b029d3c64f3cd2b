/*
 * Describes a structured type as a named set of properties and decides whether another type has
 * the same structure. Properties are matched by name regardless of order, and when two matched
 * properties use different type mapping keys, the mapped types are compared recursively through
 * propertyTypeMappings and types. A per-thread list of pairs under comparison lets
 * self-referencing types finish, because a pair already in progress counts as equal. Name and
 * BaseTypeMapping are checked only when deepEqual is set, and nested calls always pass false.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    class ComplexType : ItemType
    {
        public ComplexType(string name)
        {
            Name = name;
            Properties = new List<ComplexTypeProperty>();
        }

        public string Name { get; set; }
        public int? BaseTypeMapping { get; set; }

        public List<ComplexTypeProperty> Properties { get; }

        // Pairs currently being compared on this thread, so self-referencing types terminate.
        [System.ThreadStatic]
        private static List<KeyValuePair<ComplexType, ComplexType>> _comparing;

        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool deepEqual = false)
        {
            if (!(obj is ComplexType other))
                return false;

            // A count mismatch fails early, so the name search below only has to find each of this
            // type's properties in the other type.
            if (Properties.Count != other.Properties.Count)
                return false;

            if (_comparing == null)
                _comparing = new List<KeyValuePair<ComplexType, ComplexType>>();
            // Meeting the same pair again means a cycle, so it is assumed equal and the enclosing
            // comparison decides.
            if (_comparing.Any(p => ReferenceEquals(p.Key, this) && ReferenceEquals(p.Value, other)))
                return true;
            _comparing.Add(new KeyValuePair<ComplexType, ComplexType>(this, other));

            try
            {
                foreach (var property in Properties)
                {
                    // The order of elements may vary, therefore we do a search by name before comparing their types
                    var otherProperty = other.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (otherProperty == null)
                        return false;

                    // Identical mapping keys need no lookup. Otherwise a key missing from either
                    // dictionary makes the indexer throw KeyNotFoundException.
                    if (property.TypeMapping != otherProperty.TypeMapping)
                    {
                        // Nested types should at least be equal if not exactly the same type
                        if (!types[propertyTypeMappings[property.TypeMapping]].IsEqual(
                                types[propertyTypeMappings[otherProperty.TypeMapping]],
                                propertyTypeMappings,
                                types, false))
                            return false;
                    }
                }
            }
            finally
            {
                // Nested calls pop their own entries first, so the last entry is always the pair
                // pushed above.
                _comparing.RemoveAt(_comparing.Count - 1);
            }

            if (deepEqual)
            {
                return Name == other.Name && BaseTypeMapping == other.BaseTypeMapping;
            }

            return true;
        }
    }
}
