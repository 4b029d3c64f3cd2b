/*
 * Converts a schema or sample document into CustomType definitions through an intermediate graph
 * of item types. Create picks a subclass by probing the data. Each subclass fills types with
 * entries keyed from 0, the first being the root complex type, while complex-type properties reach
 * their types indirectly through propertyTypeMappings. MergeDuplicateTypes can collapse equal
 * complex types by rewriting those mappings. CreateCustomTypes then builds CustomType objects by
 * walking from the root, and RefreshCustomTypeReferences rebuilds custom-type references from the
 * finished types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal abstract class DataTypeToCustomType
    {
        /// <summary>
        /// Null data, or data matching none of the probes, yields an InvalidDataType that reports
        /// itself as unsupported instead of throwing.
        /// </summary>
        public static DataTypeToCustomType Create(string desiredName, string data, Func<string, bool, string> getUniqueName)
        {

            if (data == null)
            {
                return new InvalidDataType(data, getUniqueName);
            }
            // Order is important here as schemas are also valid XML or JSON.
            else if (XmlHelpers.IsValidXmlSchema(data))
            {
                return new XsdToCustomType(desiredName, data, getUniqueName);
            }
            else if (XmlHelpers.IsValidXml(data))
            {
                return new XmlToCustomType(desiredName, data, getUniqueName);
            }
            else if (JsonHelpers.IsValidJsonSchema(data))
            {
                return new JsonSchemaToCustomType(desiredName, data, getUniqueName);
            }
            else if (JsonHelpers.IsValidJson(data))
            {
                return new JsonToCustomType(desiredName, data, getUniqueName);
            }
            else
            {
                return new InvalidDataType(data, getUniqueName);
            }
        }

        protected DataTypeToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName)
        {
            this.desiredName = desiredName;
            this.data = data;
            this.getUniqueName = getUniqueName;
            propertyTypeMappings = new Dictionary<int, int>();
            propertyMappingCounter = 0;
            customTypes = new Dictionary<ComplexType, CustomType>();
            types = new Dictionary<int, ItemType>();
            typeCounter = 0;
        }

        /// <summary>
        /// Wraps the abstract check for callers that only need a flag. error stays null on success
        /// and takes the result's Error text on failure, which may be empty.
        /// </summary>
        public bool CanCreateFromData(out string error)
        {
            error = null;
            DataResult result = CanCreateFromData();
            if(!result.CanCreate)
            {
                error = result.Error;
            }
            return result.CanCreate;
        }

        public abstract CustomType[] CreateFromData();

        public abstract DataResult CanCreateFromData();

        /// <summary>
        /// Prefixes the name with baseName and an underscore when one is given, so name "Address"
        /// with baseName "Person" asks getUniqueName for "Person_Address". The callback decides the
        /// final unique name.
        /// </summary>
        protected string GetUniqueName(string name, string baseName, bool allowNameWithoutSeed)
        {
            return string.IsNullOrEmpty(baseName) ? getUniqueName(name, allowNameWithoutSeed) : getUniqueName($"{baseName}_{name}", allowNameWithoutSeed);
        }

        protected void RefreshCustomTypeReferences()
        {
            // Snapshots the generated types so the lookup below can see all of them. First throws
            // if a reference's Id matches no generated type.
            var generatedCustomTypes = customTypes.Values.ToList();
            Func<string, CustomTypeReference> CreateCustomTypedReferenceFromComplexType = id =>
            {
                return generatedCustomTypes.Where(ct => ct.Id == id).First().ToTypeReference();
            };

            foreach (var customType in generatedCustomTypes)
            {
                foreach (var property in customType.Properties)
                {
                    // Direct custom references and lists whose element is a custom reference are
                    // both replaced with a reference built from the matching generated type.
                    // Simple types and other lists are left as they are.
                    if (property.TypeReference is CustomTypeReference)
                    {
                        property.TypeReference = CreateCustomTypedReferenceFromComplexType(property.TypeReference.Id);
                    }
                    else if (property.TypeReference.IsList && property.TypeReference.GetEnumerableContentType() is CustomTypeReference)
                    {
                        property.TypeReference = TypeReference.CreateList(
                            CreateCustomTypedReferenceFromComplexType(
                                property.TypeReference.GetEnumerableContentType().Id));
                    }
                }
            }
        }

        /// <summary>
        /// Groups non-root complex types that IsEqual treats as equal. It may rename the first key
        /// of each group, then points every property mapping aimed at another member of the group
        /// to that first key.
        /// </summary>
        protected void MergeDuplicateTypes(bool deepEqual = false)
        {
            // ToList to force eager evaluation (so that the query doesn't change during the following loop)
            var complexTypesWithoutRoot = types.Where(t => t.Key != rootTypeIndex && t.Value is ComplexType);
            // The root is kept out of grouping, so its key is never redirected to another entry.
            var duplicateTypeKeys = complexTypesWithoutRoot
                .GroupBy(t => t.Value, t => t.Key, new ItemTypeComparer(propertyTypeMappings, types, deepEqual))
                .Where(t => t.Count() > 1)
                .ToList();

            foreach (var duplicateTypeKey in duplicateTypeKeys)
            {
                var customTypeKeys = duplicateTypeKey;
                // Mapping ids whose target is any key in this group; they identify the properties
                // that use one of the duplicate types.
                var propertyNamesWithDuplicateTypeKeys = propertyTypeMappings.Where(ptm => customTypeKeys.Contains(ptm.Value)).Select(ptm => ptm.Key);

                var namesReferencingDuplicateTypeKeys = types.Values.OfType<ComplexType>()
                    .SelectMany(complexType => complexType.Properties, (complexType, property) => new { complexType, property })
                    .Where(a => propertyNamesWithDuplicateTypeKeys.Contains(a.property.TypeMapping))
                    .Select(a => new { ComplexTypeName = a.complexType.Name, PropertyName = a.property.Name });

                var firstDuplicateTypeKeyEntry = duplicateTypeKey.First();
                // Renaming happens only when all referencing properties belong to complex types of
                // a single name. Otherwise the first type keeps its existing name.
                if (namesReferencingDuplicateTypeKeys.Select(pn => pn.ComplexTypeName).Distinct().Count() == 1)
                {
                    var commonName = GetCommonName(namesReferencingDuplicateTypeKeys.Select(pn => pn.PropertyName).Distinct(),
                                                   namesReferencingDuplicateTypeKeys.First().ComplexTypeName);
                    var nameToUse = commonName;
                    int counter = 1;
                    // Appends 2, 3 and so on until no complex type has the name. For example, if
                    // "Person_Address" is taken, "Person_Address2" is tried first, because counter
                    // is incremented before use.
                    while (types.Values.OfType<ComplexType>().Select(ct => ct.Name).Contains(nameToUse))
                    {
                        nameToUse = string.Format("{0}{1}", commonName, ++counter);
                    }
                    (types[firstDuplicateTypeKeyEntry] as ComplexType).Name = nameToUse;
                }

                foreach (var duplicateTypeKeyEntry in duplicateTypeKey.Skip(1))
                {
                    // Set property type mapping to the first type mapping.
                    // Unused types will be removed when creating custom types.
                    foreach (var propertyTypeMapping in propertyTypeMappings.Where(ptm => ptm.Value == duplicateTypeKeyEntry).ToList())
                    {
                        propertyTypeMappings[propertyTypeMapping.Key] = firstDuplicateTypeKeyEntry;
                    }
                }
            }
        }

        /// <summary>
        /// Keys are handed out in sequence from 0, so the first entry added becomes the root at
        /// rootTypeIndex. Each call returns the key it just used.
        /// </summary>
        protected int AddTypeEntry(ItemType type)
        {
            types.Add(typeCounter, type);
            return typeCounter++;
        }

        protected void CreateCustomTypes()
        {
            // Precondition: entry 0 exists and is a complex type. Otherwise an exception is thrown
            // before any custom type is built.
            if (!types.ContainsKey(rootTypeIndex) || !(types[rootTypeIndex] is ComplexType))
            {
                throw new Exception("Cannot locate complex root type.");
            }
            // Only types reachable from the root through properties, lists and base types become
            // custom types. This is how entries left unreferenced after merging drop out.
            CreateTypeReference(types[rootTypeIndex]);
        }

        /// <summary>
        /// Maps an item type to a reference. Simple types wrap their CLR type, lists recurse on
        /// their element entry, and complex types produce or reuse a CustomType.
        /// </summary>
        private ITypeReference CreateTypeReference(ItemType type)
        {
            if (type is SimpleType)
            {
                return TypeReference.Create((type as SimpleType).Type);
            }
            else if (type is ListType)
            {
                return TypeReference.CreateList(CreateTypeReference(types[(type as ListType).TypeEntryKey]));
            }
            else if (type is ComplexType)
            {
                var complexType = type as ComplexType;
                // Create a custom type reference if the custom type has been created
                if (customTypes.ContainsKey(complexType))
                {
                    return customTypes[complexType].ToTypeReference();
                }

                // Create the custom type and add its properties
                var customType = new CustomType(complexType.Name);
                // The custom type is registered before its properties are filled. A property that
                // leads back to this complex type then finds it above, and the recursion ends.
                customTypes.Add(complexType, customType);
                AddProperties(complexType, customType);
                AddBaseTypeProperties(complexType, customType);

                return customType.ToTypeReference();
            }

            throw new Exception("Unknown type specified.");
        }

        /// <summary>
        /// Each property's type is resolved through its mapping id and then the type key. A name
        /// already present is skipped, so the first property with a given name wins.
        /// </summary>
        private CustomType AddProperties(ComplexType complexType, CustomType customType)
        {
            foreach (var property in complexType.Properties)
            {
                if (customType.Properties.All(p => p.Name != property.Name))
                {
                    var typeReference = CreateTypeReference(types[propertyTypeMappings[property.TypeMapping]]);
                    customType.Properties.Add(new CustomTypeProperty(property.Name, typeReference));
                }
            }

            return customType;
        }

        /// <summary>
        /// Own properties are added first, then the properties of each base type up the chain. A
        /// base property whose name the derived type already has is therefore ignored.
        /// </summary>
        private void AddBaseTypeProperties(ComplexType complexType, CustomType customType)
        {
            while (complexType.BaseTypeMapping.HasValue)
            {
                var baseTypeComplexType = types[complexType.BaseTypeMapping.Value] as ComplexType;
                AddProperties(baseTypeComplexType, customType);
                complexType = baseTypeComplexType;
            }
        }

        /// <summary>
        /// Mapping ids also start at 0 and grow by one. Properties store these ids instead of type
        /// keys, so a merge can retarget many properties by changing dictionary values.
        /// </summary>
        protected int AddPropertyTypeMappingEntry(int typeEntryKey)
        {
            propertyTypeMappings.Add(propertyMappingCounter, typeEntryKey);
            return propertyMappingCounter++;
        }

        /// <summary>
        /// Returns the key of a complex type with the given name, or -1 when no complex type has
        /// that name.
        /// </summary>
        protected int GetTypeEntryId(string typeName)
        {
            if (types.Where(t => t.Value is ComplexType).Any(t => (t.Value as ComplexType).Name == typeName))
            {
                return types.Where(t => t.Value is ComplexType).FirstOrDefault(t => (t.Value as ComplexType).Name == typeName).Key;
            }
            return -1;
        }

        /// <summary>
        /// Derives a name for a merged type from the names of the properties that use it, prefixed
        /// with baseName. With no names it returns baseName_Type, and with exactly one name it uses
        /// baseName_ plus that name.
        /// </summary>
        private string GetCommonName(IEnumerable<string> propertyNames, string baseName)
        {
            var defaultName = getUniqueName($"{baseName}_Type", true);
            // Don't attempt to find common name if there are no properties.
            if (!propertyNames.Any())
            {
                return defaultName;
            }
            // Return the property name if there is only one property.
            if (propertyNames.Count() == 1)
            {
                return getUniqueName($"{baseName}_{propertyNames.First()}", true);
            }
            var commonPropertyNamePrefix = string.Empty;
            // Find common property name prefix.
            int counter = minimumStringSimilarity;
            // Grows the shared prefix one character at a time, starting at 3. It stops at the
            // first length where the names differ, a name runs out, or the candidate contains a
            // space or underscore. For example, "billingAddress" and "billingContact" give
            // "billing".
            while (propertyNames.All(pn => pn.Length >= counter) && propertyNames.Select(pn => pn.Substring(0, counter)).Distinct().Count() == 1)
            {
                string newValue = propertyNames.First().Substring(0, counter);
                if (newValue.IndexOfAny(trimCharacters) != -1)
                {
                    break;
                }
                commonPropertyNamePrefix = newValue;
                counter++;
            }
            // If the common prefix is empty then try the suffix
            if (string.IsNullOrEmpty(commonPropertyNamePrefix))
            {
                // Same search from the end of the names. For example, "homeAddress" and
                // "workAddress" share no 3-character prefix but give the suffix "Address".
                counter = minimumStringSimilarity;
                while (propertyNames.All(pn => pn.Length >= counter) && propertyNames.Select(pn => pn.Substring(pn.Length - counter, counter)).Distinct().Count() == 1)
                {
                    var first = propertyNames.First();
                    string newValue = first.Substring(first.Length - counter, counter);
                    if (newValue.IndexOfAny(trimCharacters) != -1)
                    {
                        break;
                    }
                    commonPropertyNamePrefix = newValue;
                    counter++;
                }
            }            
            // Names shorter than 3 characters, or with no shared part, fall back to the default
            // name.
            if (!string.IsNullOrEmpty(commonPropertyNamePrefix))
            {
                return getUniqueName($"{baseName}_{commonPropertyNamePrefix}", true);
            }
            return defaultName;
        }

        /// <summary>
        /// Converter for null or unrecognised data: it always reports Data.NotSupported and
        /// produces no types.
        /// </summary>
        private class InvalidDataType : DataTypeToCustomType
        {
            public InvalidDataType(string data, Func<string, bool, string> getUniqueName) : base(null, data, getUniqueName) { }

            public override DataResult CanCreateFromData() 
            {
                return new DataResult
                {
                    CanCreate = false,
                    DataType = Data.NotSupported,
                    Error = "Unsupported data type"
                };
            }

            public override CustomType[] CreateFromData()
            {
                return new CustomType[0];
            }
        }
        protected readonly string desiredName;

        protected readonly string data;

        protected readonly Func<string, bool, string> getUniqueName;

        /// <summary>
        /// Complex types already converted, filled by CreateTypeReference; its values are what the
        /// subclasses return.
        /// </summary>
        protected readonly Dictionary<ComplexType, CustomType> customTypes;

        /// <summary>
        /// Item type graph keyed by the sequential ids from AddTypeEntry; ListType and
        /// BaseTypeMapping refer to these keys.
        /// </summary>
        protected readonly Dictionary<int, ItemType> types;

        /// <summary>
        /// Maps a property mapping id to a type key; this extra hop is what MergeDuplicateTypes
        /// rewrites.
        /// </summary>
        private readonly Dictionary<int, int> propertyTypeMappings;

        private const int rootTypeIndex = 0;

        private int propertyMappingCounter;

        private int typeCounter;

        /// <summary>
        /// Shortest shared prefix or suffix that GetCommonName will accept.
        /// </summary>
        private const int minimumStringSimilarity = 3;

        /// <summary>
        /// A candidate common part containing one of these ends the search at the previous length.
        /// </summary>
        private static readonly char[] trimCharacters = new char[] { ' ', '_' };
    }
}
