/*
 * Shared machinery for importers that first describe types in an intermediate table and then turn
 * that table into custom types. Subclasses fill types through AddTypeEntry (sequential keys, root
 * at key 0) and link properties to types through AddPropertyTypeMappingEntry. This extra mapping
 * layer lets MergeDuplicateTypes redirect every property of a duplicate by rewriting mapping
 * values. CreateCustomTypes then builds one CustomType per complex type reachable from the root,
 * and RefreshCustomTypeReferences rebinds references among them. Calls go in this order: fill,
 * optional merge, CreateCustomTypes, RefreshCustomTypeReferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.TypeImport.Interfaces;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    abstract class TypeImporter : ITypeImporter
    {
        /// <summary>
        /// The first entry a subclass adds is its root complex type; conversion starts there, and
        /// merging leaves it out.
        /// </summary>
        private const int RootTypeIndex = 0;
        /// <summary>
        /// Shortest shared prefix or suffix that GetCommonName accepts as a name.
        /// </summary>
        private const int MinimumStringSimilarity = 3;
        /// <summary>
        /// A candidate common name containing any of these characters ends the prefix or suffix
        /// search.
        /// </summary>
        private static readonly char[] trimCharacters = { ' ', '_' };

        protected readonly string desiredName;
        protected readonly string? data;
        protected readonly Func<string, bool, string> getUniqueName;
        /// <summary>
        /// Keyed by the intermediate ComplexType. It also serves as the memo that stops
        /// CreateTypeReference from converting a type twice or looping on recursive types.
        /// </summary>
        protected readonly Dictionary<ComplexType, CustomType> customTypes;
        /// <summary>
        /// Intermediate type table, keyed by typeCounter values that are never reused.
        /// </summary>
        protected readonly Dictionary<int, ItemType> types;

        private readonly ITypeReferenceFactory typeFactory = Resolver.Get<ITypeReferenceFactory>();
        /// <summary>
        /// Maps a property mapping key (held in ComplexTypeProperty.TypeMapping) to a type key;
        /// merging rewrites the values.
        /// </summary>
        private readonly Dictionary<int, int> propertyTypeMappings;
        /// <summary>
        /// Maps a duplicate type key to its surviving key. It is used where a ListType holds a type
        /// key directly instead of a mapping.
        /// </summary>
        private readonly Dictionary<int, int> mergedTypeKeys = new Dictionary<int, int>();
        private int propertyMappingCounter;
        private int typeCounter;

        protected TypeImporter(string desiredName, string? data, Func<string, bool, string> getUniqueName)
        {
            this.desiredName = desiredName;
            this.data = data;
            this.getUniqueName = getUniqueName;

            this.propertyTypeMappings = new Dictionary<int, int>();
            this.propertyMappingCounter = 0;

            this.customTypes = new Dictionary<ComplexType, CustomType>();
            this.types = new Dictionary<int, ItemType>();
            this.typeCounter = 0;
        }

        public abstract ImportInfo GetImportInfo();

        public abstract CustomType[] CreateFromData();

        /// <summary>
        /// Prefixes the parent's name: "lines" under "Order" is passed to the callback as
        /// "Order_lines", and the callback returns the final name.
        /// </summary>
        protected string GetUniqueName(string name, string? baseName, bool allowNameWithoutSeed)
        {
            if (string.IsNullOrEmpty(baseName))
                return getUniqueName(name, allowNameWithoutSeed);
            return getUniqueName(baseName + "_" + name, allowNameWithoutSeed);
        }

        /// <summary>
        /// Replaces every custom type reference, direct or as list content, with one created from
        /// the generated CustomType that has the same Id; an Id with no generated type makes First
        /// throw.
        /// </summary>
        protected void RefreshCustomTypeReferences()
        {
            var generatedCustomTypes = customTypes.Values.ToList();
            Func<string, ICustomTypeReference> customTypeReferenceGetter = (id) => 
            {
                return generatedCustomTypes.Where(ct => ct.Id == id).First().ToCustomTypeReference();
            };

            foreach (var type in generatedCustomTypes)
            {
                foreach (var property in type.Properties)
                {
                    if (property.TypeReference is ICustomTypeReference customType)
                    {
                        property.TypeReference = customTypeReferenceGetter(property.TypeReference.Id);
                    }
                    else if (property.TypeReference.IsList && property.TypeReference.GetEnumerableContentType() is ICustomTypeReference listCustomType)
                    {
                        property.TypeReference = typeFactory.CreateList(customTypeReferenceGetter(property.TypeReference.GetEnumerableContentType()!.Id));
                    }
                }
            }

        }

        /// <summary>
        /// Groups non-root complex types that ItemTypeComparer treats as equal, with deepEqual
        /// passed to the comparer, and keeps the first key of each group. Every mapping to another
        /// member of the group is pointed at that survivor and recorded in mergedTypeKeys. As a
        /// result, the other members are no longer reachable from the root and are not converted.
        /// </summary>
        protected void MergeDuplicateTypes(bool deepEqual = false)
        {
            var duplicateTypeKeyEntries = types.Where(t => t.Key != RootTypeIndex && t.Value is ComplexType)
                                               .GroupBy(t => t.Value, t => t.Key, new ItemTypeComparer(propertyTypeMappings, types, deepEqual))
                                               .Where(t => t.Count() > 1)
                                               .ToList();

            foreach (var duplicateTypeKeyEntryList in duplicateTypeKeyEntries)
            {
                var customTypeKeys = duplicateTypeKeyEntryList;

                // Mapping keys of every property whose type is any member of the group.
                var propertyTypeMappingKeys = propertyTypeMappings.Where(ptm => customTypeKeys.Contains(ptm.Value))
                                                                  .Select(ptm => ptm.Key);

                // Pairs each such property with the complex type that declares it.
                var propertyNames = types.Values
                                         .OfType<ComplexType>()
                                         .SelectMany(complexType => complexType.Properties, (complexType, property) => new { complexType, property })
                                         .Where(a => propertyTypeMappingKeys.Contains(a.property.TypeMapping))
                                         .Select(a => new { ComplexTypeName = a.complexType.Name, PropertyName = a.property.Name });

                var commonDuplicateTypeKeyEntry = duplicateTypeKeyEntryList.First();

                // The survivor is renamed only when one type owns every using property. An empty
                // set (count 0) also fails this test, so a group used only as list items keeps its
                // name.
                if (propertyNames.Select(pn => pn.ComplexTypeName).Distinct().Count() == 1)
                {
                    var optimalDuplicateTypeName = GetCommonName(propertyNames.Select(pn => pn.PropertyName).Distinct(),
                                                                propertyNames.First().ComplexTypeName);

                    // Adds a numeric suffix until no complex type has the name. Example: if
                    // "Order_Address" is taken, the next tries are "Order_Address2", then
                    // "Order_Address3".
                    var proposedDuplicateTypeName = optimalDuplicateTypeName;
                    var counter = 1;

                    while (types.Values.OfType<ComplexType>().Select(ct => ct.Name).Contains(proposedDuplicateTypeName))
                        proposedDuplicateTypeName = $"{optimalDuplicateTypeName}{++counter}";

                    ((ComplexType)types[commonDuplicateTypeKeyEntry]).Name = proposedDuplicateTypeName;
                }

                // Only the other members are remapped; mappings that already point at the survivor
                // stay as they are.
                foreach (var duplicateTypeKeyEntry in duplicateTypeKeyEntryList.Skip(1))
                {
                    mergedTypeKeys[duplicateTypeKeyEntry] = commonDuplicateTypeKeyEntry;
                    foreach (var existingTypeReference in propertyTypeMappings.Where(ptm => ptm.Value == duplicateTypeKeyEntry).ToList())
                    {
                        propertyTypeMappings[existingTypeReference.Key] = commonDuplicateTypeKeyEntry;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the key just used and then advances the counter, so keys follow insertion order
        /// from 0.
        /// </summary>
        protected int AddTypeEntry(ItemType type)
        {
            types.Add(typeCounter, type);
            return typeCounter++;
        }

        protected void CreateCustomTypes()
        {
            // Conversion needs the root complex entry at key 0, and anything not reachable from it
            // is left out of customTypes.
            if (!types.ContainsKey(RootTypeIndex) || !(types[RootTypeIndex] is ComplexType))
                throw new Exception("Cannot locate complex root type.");

            CreateTypeReference(types[RootTypeIndex]);
        }

        protected int AddPropertyTypeMappingEntry(int typeEntryKey)
        {
            propertyTypeMappings.Add(propertyMappingCounter, typeEntryKey);
            return propertyMappingCounter++;
        }

        /// <summary>
        /// Simple types become compiled references. Lists wrap the converted item type after
        /// following merges, so A merged into B merged into C resolves to C. Each complex type is
        /// converted once. Its CustomType is stored before its properties are added, so a property
        /// leading back to it returns the stored reference.
        /// </summary>
        private ITypeReference CreateTypeReference(ItemType type)
        {
            if (type is SimpleType simpleType)
                return typeFactory.CreateCompiled(simpleType.Type);
            else if (type is ListType listType)
            {
                var itemTypeKey = listType.TypeEntryKey;
                while (mergedTypeKeys.TryGetValue(itemTypeKey, out var mergedTypeKey))
                    itemTypeKey = mergedTypeKey;
                var itemType = CreateTypeReference(types[itemTypeKey]);
                return typeFactory.CreateList(itemType);
            }
            else if (type is ComplexType complexType)
            {
                if (customTypes.ContainsKey(complexType))
                    return customTypes[complexType].ToTypeReference();

                var customType = new CustomType(complexType.Name, null!);
                customTypes.Add(complexType, customType);

                AddProperties(complexType, customType);
                AddBaseTypeProperties(complexType, customType);

                return customType.ToTypeReference();
            }
            else
                throw new Exception("Unknown type specified.");
        }

        /// <summary>
        /// Adds each property whose name the custom type lacks, resolving its type through the
        /// possibly remapped mapping. Own properties are added before base ones, so an own property
        /// hides a base property of the same name.
        /// </summary>
        private CustomType AddProperties(ComplexType complexType, CustomType customType)
        {
            foreach (var property in complexType.Properties)
            {
                if (customType.Properties.All(p => p.Name != property.Name))
                {
                    var ct = CreateTypeReference(types[propertyTypeMappings[property.TypeMapping]]);
                    customType.Properties.Add(new CustomTypeProperty(property.Name, ct, string.Empty));
                }
            }
            return customType;
        }

        private void AddBaseTypeProperties(ComplexType complexType, CustomType customType)
        {
            // Walks the base chain upward through type keys, adding the properties found at each
            // level.
            while (complexType.BaseTypeMapping != null)
            {
                var baseType = (ComplexType)types[complexType.BaseTypeMapping.Value];
                AddProperties(baseType, customType);

                complexType = baseType;
            }
        }

        /// <summary>
        /// Derives a name for a merged type from the property names that use it. No names gives
        /// baseName_Type, and one name gives baseName_name. Otherwise the longest shared prefix of
        /// at least three characters is used, or failing that the longest shared suffix. Example:
        /// "itemList" and "itemArray" share the prefix "item", while "homeAddress" and
        /// "workAddress" share only the suffix "Address".
        /// </summary>
        private string GetCommonName(IEnumerable<string> propertyNames, string baseName)
        {
            var defaultName = getUniqueName(baseName + "_Type", true);

            if (!propertyNames.Any())
                return defaultName;

            if (propertyNames.Count() == 1)
                return getUniqueName(baseName + "_" + propertyNames.First(), true);

            var commonName = string.Empty;
            var counter = MinimumStringSimilarity;

            while (propertyNames.All(pn => pn.Length >= counter) && propertyNames.Select(pn => pn.Substring(0, counter)).Distinct().Count() == 1)
            {
                var possibleCommonName = propertyNames.First().Substring(0, counter);
                // The search stops before a candidate with a space or underscore, so "first_name"
                // and "first_nick" give "first".
                if (possibleCommonName.IndexOfAny(trimCharacters) != -1)
                    break;
                commonName = possibleCommonName;
                counter++;
            }

            // The suffix search runs only if no prefix was found, and it starts again from the
            // minimum length.
            if (string.IsNullOrEmpty(commonName))
            {
                counter = MinimumStringSimilarity;

                while (propertyNames.All(pn => pn.Length >= counter) && propertyNames.Select(pn => pn.Substring(pn.Length - counter, counter)).Distinct().Count() == 1)
                {
                    var str = propertyNames.First();
                    var possibleCommonName = str.Substring(str.Length - counter, counter);
                    if (possibleCommonName.IndexOfAny(trimCharacters) != -1)
                        break;
                    commonName = possibleCommonName;
                    counter++;
                }
            }

            if (!string.IsNullOrEmpty(commonName))
                return getUniqueName(baseName + "_" + commonName, true);

            return defaultName;
        }
    }
}
