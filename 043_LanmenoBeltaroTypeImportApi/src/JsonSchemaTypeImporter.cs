/*
 * Builds custom types from a JSON Schema document. CreateFromData checks the input through
 * GetImportInfo and parses the schema, unwrapping a root array to its item schema. It then walks
 * the schema recursively. CreateFromSchemaData registers one complex type per object schema, and
 * CreateType maps each property schema to a simple, list or nested complex entry in the base
 * class's tables. The base class turns those tables into custom types, starting at the root entry,
 * and rebinds their references. An object schema reached again by reference reuses its existing
 * entry through schemaTypeMappings.
 */
using NJsonSchema;
using NJsonSchema.References;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.TypeImport.Interfaces;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    class JsonSchemaTypeImporter : TypeImporter
    {
        /// <summary>
        /// Maps the hash code of each object schema already turned into a complex type to that
        /// type's key, so a later reference to the same schema reuses the entry instead of building
        /// it again.
        /// </summary>
        private readonly Dictionary<int, int> schemaTypeMappings = new Dictionary<int, int>();

        public JsonSchemaTypeImporter(string desiredName, string? data, Func<string, bool, string> getUniqueName) : base(desiredName, data, getUniqueName)
        {
        }

        public override CustomType[] CreateFromData()
        {
            var importInfo = GetImportInfo();

            if (!importInfo.CanCreate)
                throw new Exception(importInfo.Error!);

            // Parses synchronously by waiting on the asynchronous loader.
            var schemaData = JsonSchema.FromJsonAsync(data!).Result;
            // A root array schema describes its items, so the item schema, or the definition it
            // references, becomes the root type.
            if (schemaData.Type == JsonObjectType.Array)
            {
                schemaData = schemaData.Item!;
                if (schemaData.HasReference)
                    schemaData = schemaData.Reference!;
            }

            // The root schema's entry is the first one added, so it gets key 0, which
            // CreateCustomTypes requires; with no desired name it is called "Type".
            CreateFromSchemaData(string.IsNullOrEmpty(desiredName) ? "Type" : desiredName, string.Empty, schemaData, false);
            // No duplicate merge runs here; shared definitions are instead reused through
            // schemaTypeMappings while the tables are filled.
            CreateCustomTypes();
            RefreshCustomTypeReferences();

            return customTypes.Values.ToArray();
        }

        public override ImportInfo GetImportInfo()
        {
            try
            {
                // Invalid JSON is rejected first; the schema check that follows is a substring
                // test on the raw text, not a parse of the keyword.
                if (!JsonHelpers.IsValidJson(data))
                {
                    return ImportInfo.ForError("Data is not valid JSON.");
                }

                if (!data!.Contains("$schema"))
                {
                    return ImportInfo.ForError("No schema found.");
                }

                return ImportInfo.ForDataType(DataType.JsonSchema);
            }
            catch (Exception ex)
            {
                // Any exception raised by the checks becomes an error result, so this method
                // reports failure through its return value instead of throwing.
                return ImportInfo.ForError(ex.Message);
            }

        }

        /// <summary>
        /// Registers the complex type and records its schema in schemaTypeMappings before visiting
        /// any property, so a property that leads back to this schema resolves to this key instead
        /// of recursing without end. Each property gets its own mapping entry pointing at its
        /// type's key. Example: root "Order" with object property "customer" asks getUniqueName for
        /// "Order", then for "Order_customer".
        /// </summary>
        private int CreateFromSchemaData(string name, string baseName, JsonSchema schema, bool allowNameWithoutSeed)
        {
            var nameUtility = Resolver.Get<INameUtility>();
            var complexType = new ComplexType(GetUniqueName(name, baseName, allowNameWithoutSeed));
            var key = AddTypeEntry(complexType);

            schemaTypeMappings.Add(schema.GetHashCode(), key);

            foreach (var property in schema.Properties.Values)
            {
                // The property keeps the name cleaned by INameUtility, while the raw JSON name
                // seeds any nested type name.
                var validName = nameUtility.GetValidName(property.Name);

                var typeMappingKey = CreateType(property, property.Name, complexType.Name);

                var complexTypeProperty = new ComplexTypeProperty(validName, AddPropertyTypeMappingEntry(typeMappingKey));

                complexType.Properties.Add(complexTypeProperty);
            }

            return key;
        }
        /// <summary>
        /// Type flags are tested in a fixed order, so a schema with several flags takes the first
        /// match: ["string","null"] becomes string and ["integer","number"] becomes long. Each
        /// primitive adds a fresh SimpleType entry.
        /// </summary>
        private int CreateType(JsonSchema property, string propertyName, string baseName)
        {
            if (property.Type.HasFlag(JsonObjectType.String))
                return AddTypeEntry(new SimpleType(typeof(string)));

            if (property.Type.HasFlag(JsonObjectType.Boolean))
                return AddTypeEntry(new SimpleType(typeof(bool)));

            if (property.Type.HasFlag(JsonObjectType.Integer))
                return AddTypeEntry(new SimpleType(typeof(long)));

            if (property.Type.HasFlag(JsonObjectType.Number))
                return AddTypeEntry(new SimpleType(typeof(double)));

            // An array becomes a list over its item schema, taken from Item or from an Items
            // collection with exactly one entry; other item layouts fall through to the exception
            // at the end.
            if (property.Type.HasFlag(JsonObjectType.Array))
            {
                int? typeMapping = null;

                if (property.Item != null)
                    typeMapping = CreateType(property.Item, propertyName, baseName);
                else if (property.Items != null && property.Items.Count == 1)
                    typeMapping = CreateType(property.Items.ElementAt(0), propertyName, baseName);

                if (typeMapping != null)
                    return AddTypeEntry(new ListType(typeMapping.Value));
            }
            else
            {
                if (property.Type.HasFlag(JsonObjectType.Object))
                {
                    return CreateFromSchemaData(propertyName, baseName, property, true);
                }

                // This branch resolves a schema through its reference or through a single non-null
                // oneOf alternative.
                if (property.Type.HasFlag(JsonObjectType.None))
                {
                    // A reference to an object schema that is already built returns its existing
                    // key. A target that has a type but no Object flag is mapped inline. Any other
                    // target becomes a complex type named after its key in the document's
                    // Definitions.
                    if (property.HasReference)
                    {
                        var hashCode = property.Reference.GetHashCode();
                        if (schemaTypeMappings.ContainsKey(hashCode))
                            return schemaTypeMappings[hashCode];
                        if (property.Reference.Type != JsonObjectType.None && !property.Reference.Type.HasFlag(JsonObjectType.Object))
                        {
                            return CreateType(property.Reference, propertyName, baseName);
                        }
                        return CreateFromSchemaData(GetDefinitionName(property.Reference), baseName, property.Reference, true);
                    }
                    else if (HasSingleOneOfSchema(property.OneOf, out var oneOfSchema))
                    {
                        // Example: oneOf [{"type":"null"}, {"$ref": ...}] is mapped as the
                        // referenced schema.
                        return CreateType(oneOfSchema, propertyName, baseName);
                    }
                }
            }

            // Reached for schemas none of the branches above could map, such as an array without a
            // usable item schema.
            throw new NotImplementedException($"Cannot process type [{property.Type}] for property [{propertyName}].");
        }
        /// <summary>
        /// Drops alternatives whose type is exactly Null (a single flag, and that flag is Null) and
        /// succeeds only if exactly one alternative remains; a null collection counts as empty and
        /// yields false.
        /// </summary>
        private static bool HasSingleOneOfSchema(ICollection<JsonSchema>? oneOfSchemas, [NotNullWhen(true)] out JsonSchema? oneOfSchema)
        {
            var enumSchemas = (oneOfSchemas ?? Enumerable.Empty<JsonSchema>()).Where(s => SingleEnumValueSelected(s.Type) && s.Type.HasFlag(JsonObjectType.Null));
            var nonNullSchemas = (oneOfSchemas ?? Enumerable.Empty<JsonSchema>()).Except(enumSchemas).ToList();

            if (nonNullSchemas.Count == 1)
            {
                oneOfSchema = nonNullSchemas[0];
                return true;
            }

            oneOfSchema = null;
            return false;
        }
        /// <summary>
        /// Returns the key of the entry in the parent document's Definitions whose value is this
        /// schema; it throws if no entry matches.
        /// </summary>
        private static string GetDefinitionName(JsonSchema? schema)
        {
            foreach (var definition in ((JsonSchema)schema.FindParentDocument()).Definitions)
                if (definition.Value == schema)
                    return definition.Key;
            throw new Exception("Cannot locate definition for schema.");
        }
        /// <summary>
        /// True when exactly one bit is set, because flags &amp; (flags - 1) clears the lowest set
        /// bit. Example: 4 &amp; 3 = 0 gives true, while 6 &amp; 5 = 4 gives false. Zero is
        /// excluded explicitly.
        /// </summary>
        private static bool SingleEnumValueSelected(JsonObjectType type)
        {
            var flags = (int)type;
            return flags != 0 && (flags & (flags - 1)) == 0;
        }
    }
}
