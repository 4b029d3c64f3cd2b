using System;
using System.Collections.Generic;
using System.Linq;
using TypeReferenceFactory = Lanmeno.Beltaro.AssemblyResolution.Resolver;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Domain.CustomTypeReference;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType
{
    /// <summary>
    /// Converts various data types to CustomTypes.
    /// </summary>
    internal abstract class DataTypeToCustomType
    {
        #region Constants

        /// <summary>
        /// Underscore and space end a shared prefix or suffix in GetCommonName, so the common name
        /// never takes a separator.
        /// </summary>
        private static readonly char[] trimCharacters = new char[] { ' ', '_' };
        /// <summary>
        /// Every reader adds its root complex type first, so it gets key 0; merging skips it and
        /// CreateCustomTypes starts from it.
        /// </summary>
        private const int RootTypeIndex = 0;
        /// <summary>
        /// A shared prefix or suffix must be at least three characters before it is used as a
        /// common name.
        /// </summary>
        private const int MinimumStringSimilarity = 3;

        #endregion

        #region Fields

        /// <summary>
        /// Desired name of the type
        /// </summary>
        protected readonly string desiredName;

        /// <summary>
        /// The data from which the CustomTypes will get created.
        /// </summary>
        protected readonly string data;

        /// <summary>
        /// The function to get unique name of type
        /// </summary>
        protected readonly Func<string, bool, string> getUniqueName;

        /// <summary>
        /// The custom types.
        /// </summary>
        protected readonly Dictionary<ComplexType, Domain.CustomType> customTypes;

        /// <summary>
        /// The definition types.
        /// </summary>
        /// <remarks>
        /// Will contain all possible types.
        /// </remarks>
        protected readonly Dictionary<int, ItemType> types;

        /// <summary>
        /// The actual type mappings.
        /// </summary>
        /// <remarks>
        /// Needed to support merging duplicate types.
        /// Initially, the mappings are 1 to 1 with the definition types.
        /// A CustomType will be generated for each of these.
        /// If duplicate custom types exist, one instance only must be left and all mappings
        /// that point to the duplicates must be pointing to the one allowed instance.
        /// This creates the ability to have CustomTypeProperties of non-unique CustomTypes.
        /// </remarks>
        private readonly Dictionary<int, int> propertyTypeMappings;


        /// <summary>
        /// For counter properties.
        /// </summary>
        private int propertyMappingCounter;

        /// <summary>
        /// For counter types.
        /// </summary>
        private int typeCounter;


        #endregion


        /// <summary>
        /// Generates CustomTypes based on the specified data.
        /// </summary>
        /// <returns>The generated CustomTypes.</returns>
        /// <exception cref="Exception">Thrown if the data is not supported.</exception>
        public abstract Domain.CustomType[] CreateFromData();


        /// <summary>
        /// Determines whether CustomTypes can be created from the data specified.
        /// </summary>
        /// <returns>The CanCreate and error if data type is not supported.</returns>
        public abstract DataResult CanCreateFromData();


        #region Factory

        /// <summary>
        /// Factory method.
        /// </summary>
        /// <param name="desiredName">Desired name of the type.</param>
        /// <param name="data">The data for the CustomType to create.</param>
        /// <param name="getUniqueName">The function to get unique name of type.</param>
        /// <returns>A DataTypeToCustomType that is appropriate to the data specified.</returns>
        public static DataTypeToCustomType Create(string desiredName, string data, Func<string, bool, string> getUniqueName)
        {
            // Null data cannot be checked by any format test, so it goes straight to the
            // unsupported reader.
            if (data == null)
            {
                return new InvalidDataType(data, getUniqueName);
            }

            // Order matters: a schema is also well-formed XML or JSON, so schema checks must come
            // before the plain XML and JSON checks.
            if (XmlHelpers.IsValidXmlSchema(data))
            {
                return new XsdToCustomType(desiredName, data, getUniqueName);
            }
            if (XmlHelpers.IsValidXml(data))
            {
                return new XmlToCustomType(desiredName, data, getUniqueName);
            }
            if (JsonHelpers.IsValidJsonSchema(data))
            {
                return new JsonSchemaToCustomType(desiredName, data, getUniqueName);
            }
            if (JsonHelpers.IsValidJson(data))
            {
                return new JsonToCustomType(desiredName, data, getUniqueName);
            }

            return new InvalidDataType(data, getUniqueName);
        }

        #endregion


        private readonly ITypeReferenceFactory typeFactory =
            TypeReferenceFactory.Get<ITypeReferenceFactory>();


        /// <summary>
        /// Initializes a new instance of the <see cref="DataTypeToCustomType" /> class.
        /// </summary>
        /// <param name="desiredName">Desired name of the type.</param>
        /// <param name="data">The data from which the CustomTypes will get generated.</param>
        /// <param name="getUniqueName">The function to get unique name of type.</param>
        protected DataTypeToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName)
        {
            this.desiredName = desiredName;
            this.data = data;
            this.getUniqueName = getUniqueName;

            propertyTypeMappings = new Dictionary<int, int>();
            propertyMappingCounter = 0;

            customTypes = new Dictionary<ComplexType, Domain.CustomType>();
            types = new Dictionary<int, ItemType>();
            typeCounter = 0;
        }


        /// <summary>
        /// Determines whether a CustomType can be created from the data specified.
        /// </summary>
        /// <param name="error">If the data is not supported, then the error is in this out parameter.</param>
        /// <returns>True, if CustomTypes can be created, otherwise false.</returns>
        public bool CanCreateFromData(out string error)
        {
            error = null;
            var result = CanCreateFromData();
            if (!result.CanCreate)
            {
                error = result.Error;
            }
            return result.CanCreate;
        }


        /// <summary>
        /// Gets the unique name of type
        /// </summary>
        /// <param name="name">The type's name</param>
        /// <param name="baseName">The base type name.</param>
        /// <param name="allowNameWithoutSeed">Allows using the name without seed.</param>
        /// <returns>Unique name</returns>
        protected string GetUniqueName(string name, string baseName, bool allowNameWithoutSeed)
        {
            if (string.IsNullOrEmpty(baseName))
            {
                return getUniqueName(name, allowNameWithoutSeed);
            }
            return getUniqueName($"{baseName}_{name}", allowNameWithoutSeed);
        }


        /// <summary>
        /// Refreshes the properties that are of CustomType, to reference the merged CustomTypes.
        /// </summary>
        protected void RefreshCustomTypeReferences()
        {
            var generatedCustomTypes = customTypes.Values.ToList();
            // Ids are looked up among the generated types; First throws if a property references a
            // type that was not generated.
            Func<string, ICustomTypeReference> getCustomTypeRef =
                id => generatedCustomTypes.Where(ct => ct.Id == id).First().ToCustomTypeReference();
            foreach (var modelCustomType in generatedCustomTypes)
            {
                foreach (var property in modelCustomType.Properties)
                {
                    if (property.TypeReference is ICustomTypeReference)
                    {
                        // Replaces each reference with one from the generated set, so properties
                        // point at the surviving instance after merging.
                        property.TypeReference = getCustomTypeRef(property.TypeReference.Id);
                    }
                    else if (property.TypeReference.IsList && property.TypeReference.GetEnumerableContentType() is ICustomTypeReference)
                    {
                        property.TypeReference = typeFactory.CreateList(
                            getCustomTypeRef(property.TypeReference.GetEnumerableContentType().Id));
                    }
                }
            }
        }


        /// <summary>
        /// Merges duplicate types so that only unique types are in the collection.
        /// </summary>
        /// <param name="deepEqual">Whether to use Deep Equal or normal equal</param>
        protected void MergeDuplicateTypes(bool deepEqual = false)
        {
            // The root is never merged, and only complex types are grouped, since simple and list
            // types are compared through the types that hold them.
            var typeDuplicatesByKey =
                types
                .Where(t => t.Key != RootTypeIndex && t.Value is ComplexType)
                .GroupBy(t => t.Value, t => t.Key, new ItemTypeComparer(propertyTypeMappings, types, deepEqual))
                .Where(t => t.Count() > 1)
                .ToList();

            foreach (var duplicateTypeKeys in typeDuplicatesByKey)
            {
                var customTypeKeys = duplicateTypeKeys; // Type keys for types that will be merged.
                // Deferred query: it is evaluated after names change, but the keys it filters on
                // are not changed until the remapping below.
                var propertyTypeMappingKeys =
                    propertyTypeMappings.Where(ptm => customTypeKeys.Contains(ptm.Value)).Select(ptm => ptm.Key);
                var propertyNames = types
                    .Values.OfType<ComplexType>()
                    .SelectMany(complexType => complexType.Properties, (complexType, property) => new { complexType, property })
                    .Where(a => propertyTypeMappingKeys.Contains(a.property.TypeMapping))
                    .Select(a => new { ComplexTypeName = a.complexType.Name, PropertyName = a.property.Name });

                // The first key of each group survives; its name may change and all mappings to
                // the other keys are redirected to it.
                var typeEntryKeyToUse = duplicateTypeKeys.First();

                //If the same type exists with different names, generate a type name
                // which can apply to all
                if (propertyNames.Select(pn => pn.ComplexTypeName).Distinct().Count() == 1)
                {
                    var typeName = GetCommonName(propertyNames.Select(pn => pn.PropertyName).Distinct(), 
                        propertyNames.First().ComplexTypeName);
                    var typeNameToUse = typeName;
                    var index = 1;
                    // Appends a counter starting at 2 until no complex type has the name, for
                    // example Order_Item, then Order_Item2, then Order_Item3.
                    while (types.Values.OfType<ComplexType>().Select(ct => ct.Name).Contains(typeNameToUse))
                    {
                        typeNameToUse = $"{typeName}{++index}";
                    }
                    (types[typeEntryKeyToUse] as ComplexType).Name = typeNameToUse;
                }

                foreach (var duplicateTypeKeyEntry in duplicateTypeKeys.Skip(1))
                {
                    foreach (var propertyTypeMapping in
                        propertyTypeMappings
                        .Where(ptm => ptm.Value == duplicateTypeKeyEntry)
                        .ToList())
                    {
                        // Only mappings change; the duplicate entries stay in the table but are no
                        // longer reached from the root.
                        propertyTypeMappings[propertyTypeMapping.Key] = typeEntryKeyToUse;
                    }
                }
            }
        }


        /// <summary>
        /// Adds a type to the collection.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The type entry id that references the type.</returns>
        protected int AddTypeEntry(ItemType type)
        {
            types.Add(typeCounter, type);
            // Keys are handed out from 0 upward in the order types are added, so the first added
            // type is the root.
            return typeCounter++;
        }


        /// <summary>
        /// Creates all the CustomTypes.
        /// </summary>
        protected void CreateCustomTypes()
        {
            // Readers must have filled the table with a complex root at key 0 before this is
            // called.
            if (!(types.ContainsKey(RootTypeIndex) && types[RootTypeIndex] is ComplexType))
            {
                throw new Exception("Cannot locate complex root type.");
            }

            CreateTypeReference(types[RootTypeIndex]);
        }


        /// <summary>
        /// Creates a TypeReference based on the type input.
        /// </summary>
        /// <param name="type">The type to use to generate the TypeReference object.</param>
        /// <returns>A TypeReference object that wraps up the type input.</returns>
        private ITypeReference CreateTypeReference(ItemType type)
        {
            switch (type)
            {
                case SimpleType simpleType:
                    {
                        return typeFactory.CreateCompiled(simpleType.Type);
                    }

                case ListType listType:
                    {
                        var typeReference = CreateTypeReference(types[listType.TypeEntryKey]);
                        return typeFactory.CreateList(typeReference);
                    }

                case ComplexType complexType:
                    {
                        // Each complex type becomes one CustomType; returning the cached one stops
                        // endless recursion on self-referencing types and reuses merged types.
                        if (customTypes.ContainsKey(complexType))
                        {
                            return customTypes[complexType].ToTypeReference();
                        }
                        var customType = new Domain.CustomType(complexType.Name, null);
                        // Registered before properties are added, so a recursive reference back to
                        // this type finds it in the cache.
                        customTypes.Add(complexType, customType);
                        AddProperties(complexType, customType);
                        AddBaseTypeProperties(complexType, customType);
                        return customType.ToTypeReference();
                    }
                default: throw new Exception("Unknown type specified.");
            }
        }


        private Domain.CustomType AddProperties(ComplexType complexType, Domain.CustomType customType)
        {
            foreach (var property in complexType.Properties)
            {
                // A name already present wins, so properties of a derived type hide same-named
                // properties of its base types.
                if (customType.Properties.All(p => p.Name != property.Name))
                {
                    // Goes through the property mapping, so a merged duplicate resolves to the
                    // surviving type.
                    var typeReference = CreateTypeReference(types[propertyTypeMappings[property.TypeMapping]]);
                    customType.Properties.Add(new CustomTypeProperty(property.Name, typeReference, string.Empty));
                }
            }
            return customType;
        }

        /// <summary>
        /// Adds base type properties to the given custom type.
        /// Recursively iterates through base type till there is no base type remaining to add.
        /// </summary>
        /// <param name="complexType"></param>
        /// <param name="customType"></param>
        private void AddBaseTypeProperties(ComplexType complexType, Domain.CustomType customType)
        {
            // Walks up the base chain and copies each base's properties; a chain that loops back
            // on itself would never end.
            while (complexType.BaseTypeMapping.HasValue)
            {
                var baseComplexType = types[complexType.BaseTypeMapping.Value] as ComplexType;
                AddProperties(baseComplexType, customType);
                complexType = baseComplexType;
            }
        }

        /// <summary>
        /// Adds a property mapping to the collection.
        /// </summary>
        /// <param name="typeEntryKey">The type entry key.</param>
        /// <returns>The property type mapping id.</returns>
        protected int AddPropertyTypeMappingEntry(int typeEntryKey)
        {
            propertyTypeMappings.Add(propertyMappingCounter, typeEntryKey);
            return propertyMappingCounter++;
        }
        
        /// <summary>
        /// Gets the specified Type Entries based on the given typeName.
        /// </summary>
        protected int GetTypeEntryId(string typeName)
        {
            if (types.Where(t => t.Value is ComplexType).Any(t => (t.Value as ComplexType).Name == typeName))
            {
                // Returns the lowest-keyed complex type with that name, or -1 when none matches.
                return types.Where(t => t.Value is ComplexType).FirstOrDefault(t => (t.Value as ComplexType).Name == typeName).Key;
            }
            return -1;
        }

        
        /// <summary>
        /// Gets a single name for types that exist with multiple names.
        /// </summary>
        /// <param name="propertyNames">List of property names of the type with varying names.</param>
        /// <param name="baseName">Complex type name.</param>
        /// <returns>Name that will be shared between multiple types.</returns>
        private string GetCommonName(IEnumerable<string> propertyNames, string baseName)
        {
            // Fallback name when the property names share nothing, for example Order_Type.
            var typeName = getUniqueName($"{baseName}_Type", true);
            if (!propertyNames.Any())
            {
                return typeName;
            }
            if (propertyNames.Count() == 1)
            {
                // With a single property name the type is named after it, for example Order and
                // Lines give Order_Lines.
                return getUniqueName($"{baseName}_{propertyNames.First()}", true);
            }

            var str = string.Empty;
            var index = MinimumStringSimilarity;
            // Grows the shared prefix one character at a time from three, for example ShipAddress
            // and ShipDate give Ship.
            while (propertyNames.All(pn => pn.Length >= index) &&
                propertyNames.Select(pn => pn.Substring(0, index)).Distinct().Count() == 1)
            {
                var s = propertyNames.First().Substring(0, index);
                // Stop if the string contains an underscore or space.
                if (s.IndexOfAny(trimCharacters) != -1)
                {
                    break;
                }
                str = s;
                index++;
            }
            if (string.IsNullOrEmpty(str))
            {
                index = MinimumStringSimilarity;
                // Only when no prefix is shared, tries a shared suffix instead, for example
                // HomeAddress and WorkAddress give Address.
                while (propertyNames.All(pn => pn.Length >= index) &&
                    propertyNames.Select(pn => pn.Substring(pn.Length - index, index)).Distinct().Count() == 1)
                {
                    var s = propertyNames.First().Substring(propertyNames.First().Length - index, index);
                    // Stop if the string contains an underscore or space.
                    if (s.IndexOfAny(trimCharacters) != -1)
                    {
                        break;
                    }
                    str = s;
                    index++;
                }
            }

            return !string.IsNullOrEmpty(str) ? getUniqueName($"{baseName}_{str}", true) : typeName;
        }



        private class InvalidDataType : DataTypeToCustomType
        {
            /// <summary>
            /// Passes no desired name, since nothing is ever generated from unsupported data.
            /// </summary>
            public InvalidDataType(string data, Func<string, bool, string> getUniqueName) : base(null, data, getUniqueName) { }

            public override Domain.CustomType[] CreateFromData()
            {
                // Returns an empty array instead of throwing, unlike the other readers.
                return new Domain.CustomType[0];
            }

            public override DataResult CanCreateFromData()
            {
                return new DataResult { CanCreate = false, DataType = Data.NotSupported, Error = "Unsupported data type" };
            }
        }
    }
}
