/*
 * Builds custom types from a JSON Schema document parsed with NJsonSchema. CreateFromData
 * validates and parses the data, unwraps an array root to its item schema, and calls
 * CreateFromSchemaData for the root. That method registers a complex type and recurses through
 * CreateType for each property. Schemas already converted are remembered by hash code in
 * schemaTypeMappings, so a $ref back to a schema reuses its complex type. The base class then
 * turns the graph into CustomType objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NJsonSchema;
using NJsonSchema.References;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal class JsonSchemaToCustomType : DataTypeToCustomType
    {
        public JsonSchemaToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName) : base(desiredName, data, getUniqueName)
        {
            schemaTypeMappings = new Dictionary<int, int>();
        }

        public override CustomType[] CreateFromData()
        {
            DataResult result = CanCreateFromData();
            if(!result.CanCreate)
            {
                throw new Exception(result.Error);
            }
            // Parsing blocks on the async task, so a parse failure surfaces from Result wrapped in
            // an AggregateException.
            JsonSchema schema = JsonSchema.FromJsonAsync(data).Result;
            // When the root type is an array, create the types from its item schema.
            if (schema.Type == JsonObjectType.Array)
            {
                schema = schema.Item;
                if (schema.HasReference)
                {
                    schema = schema.Reference;
                }
            }
            // The root is created first, so it lands at type key 0. Without a desired name it is
            // called "Type".
            CreateFromSchemaData(string.IsNullOrEmpty(desiredName) ? "Type" : desiredName, string.Empty, schema, false);
            CreateCustomTypes();
            RefreshCustomTypeReferences();

            return customTypes.Values.ToArray();
        }

        /// <summary>
        /// Accepts any valid JSON that contains the text "$schema" anywhere. Valid JSON without it
        /// returns CanCreate false with an empty Error, and any thrown exception becomes the Error.
        /// </summary>
        public override DataResult CanCreateFromData()
        {
            DataResult result = new DataResult();
            try
            {
                if (!JsonHelpers.IsValidJson(data, out var _))
                {
                    result.Error = "Data is not valid JSON.";
                    return result;
                }
                if (!data.Contains("$schema"))
                {
                    return result;
                }
                result.DataType = Data.JsonSchema;
                result.CanCreate = true;
            }
            catch (Exception exception)
            {
                result.CanCreate = false;
                result.Error = exception.Message;
            }
            return result;
        }

        private int CreateFromSchemaData(string name, string baseName, JsonSchema schema, bool allowNameWithoutSeed)
        {
            // allowNameWithoutSeed is false only for the root; nested objects and definitions pass
            // true.
            var complexType = new ComplexType(GetUniqueName(name, baseName, allowNameWithoutSeed));
            int complexTypeId = AddTypeEntry(complexType);
            // Recorded before the properties are walked, so a property that references this same
            // schema gets this id back instead of recursing forever.
            schemaTypeMappings.Add(schema.GetHashCode(), complexTypeId);
            foreach (var schemaProperty in schema.Properties.Values)
            {
                // Clean property names.
                string propertyName = Names.GetValidName(schemaProperty.Name);
                // Create type and associated mapping if required.
                int typeEntry = CreateType(schemaProperty, schemaProperty.Name, complexType.Name);
                // Each property gets its own mapping id, even when several properties share one
                // type key.
                var complexTypeProperty = new ComplexTypeProperty(propertyName, AddPropertyTypeMappingEntry(typeEntry));
                complexType.Properties.Add(complexTypeProperty);
            }
            return complexTypeId;
        }

        /// <summary>
        /// Checks flags in a fixed order, so a union takes the first match. String wins over
        /// boolean and integer over number, so for example ["integer","null"] becomes long. Every
        /// primitive gets a fresh SimpleType entry.
        /// </summary>
        private int CreateType(JsonSchema property, string propertyName, string baseName)
        {
            if (property.Type.HasFlag(JsonObjectType.String))
            {
                return AddTypeEntry(new SimpleType(typeof(string)));
            }

            if (property.Type.HasFlag(JsonObjectType.Boolean))
            {
                return AddTypeEntry(new SimpleType(typeof(bool)));
            }

            if (property.Type.HasFlag(JsonObjectType.Integer))
            {
                return AddTypeEntry(new SimpleType(typeof(long)));
            }

            if (property.Type.HasFlag(JsonObjectType.Number))
            {
                return AddTypeEntry(new SimpleType(typeof(double)));
            }

            // An array needs a single item schema, either Item or a one-element Items. With none
            // or several, control falls through to the exception.
            if (property.Type.HasFlag(JsonObjectType.Array))
            {
                int? contentTypeEntry = null;
                if (property.Item != null)
                {
                    contentTypeEntry = CreateType(property.Item, propertyName, baseName);
                }
                else if (property.Items != null && property.Items.Count == 1)
                {
                    contentTypeEntry = CreateType(property.Items.ElementAt(0), propertyName, baseName);
                }
                if (contentTypeEntry != null)
                {
                    return AddTypeEntry(new ListType(contentTypeEntry.Value));
                }
            }
            else if (property.Type.HasFlag(JsonObjectType.Object))
            {
                // An inline object becomes a nested complex type named after the property, with
                // baseName prefixed.
                return CreateFromSchemaData(propertyName, baseName, property, true);
            }
            else if (property.Type.HasFlag(JsonObjectType.None))
            {
                // Because None is the zero flag, the enclosing check holds for every type that
                // reaches it. A reference resolves to an already converted schema, to the
                // referenced primitive or array type inline, or to a new complex type named after
                // its definition key.
                if (property.HasReference)
                {
                    int schemaId = property.Reference.GetHashCode();
                    if (schemaTypeMappings.ContainsKey(schemaId))
                    {
                        return schemaTypeMappings[schemaId];
                    }
                    else if (property.Reference.Type != JsonObjectType.None && !property.Reference.Type.HasFlag(JsonObjectType.Object))
                    {
                        return CreateType(property.Reference, propertyName, baseName);
                    }
                    else
                    {
                        return CreateFromSchemaData(GetDefinitionName(property.Reference), baseName, property.Reference, true);
                    }
                }
                else if (HasSingleOneOfSchema(property.OneOf, out var oneOfSchema))
                {
                    // A oneOf made of one schema plus null-only alternatives is treated as that
                    // one schema.
                    return CreateType(oneOfSchema, propertyName, baseName);
                }
            }

            // Reached for unhandled cases such as a lone null type, an array without a single item
            // schema, or a reference or oneOf that matches none of the cases above.
            throw new NotImplementedException($"Cannot process type [{property.Type}] for property [{propertyName}].");
        }

        // Works around weird behaviour when all properties don't share the same type.
        private static bool HasSingleOneOfSchema(ICollection<JsonSchema> oneOfSchemas, out JsonSchema oneOfSchema)
        {
            // Schemas whose type is exactly the Null flag count as null alternatives. A null
            // collection is treated as empty.
            var nullSchemas = (oneOfSchemas ?? Enumerable.Empty<JsonSchema>())
                .Where(s => SingleEnumValueSelected(s.Type) && s.Type.HasFlag(JsonObjectType.Null));
            var nonNullSchemas = (oneOfSchemas ?? Enumerable.Empty<JsonSchema>()).Except(nullSchemas).ToList();
            // Succeeds only when exactly one non-null alternative remains. For example, oneOf
            // [null, {$ref}] yields the reference schema.
            if (nonNullSchemas.Count == 1)
            {
                oneOfSchema = nonNullSchemas[0];
                return true;
            }
            oneOfSchema = null;
            return false;
        }

        private static string GetDefinitionName(JsonSchema schema)
        {
            // Finds the key under which this schema instance appears in the parent document's
            // definitions. A schema that is not listed throws.
            foreach (var definition in (schema.FindParentDocument() as JsonSchema)?.Definitions)
            {
                if (definition.Value == schema)
                {
                    return definition.Key;
                }
            }
            throw new Exception("Cannot locate definition for schema.");
        }

        private static bool SingleEnumValueSelected(JsonObjectType type)
        {
            int value = (int)type;
            // True only for a single set bit. 8 & 7 is 0, so 8 passes, while a combined value such
            // as 72 gives 72 & 71 = 64 and fails; 0 is rejected outright.
            return value != 0 && (value & value - 1) == 0;
        }

        /// <summary>
        /// Maps a schema hash code to the complex type key of a schema already converted.
        /// </summary>
        private readonly Dictionary<int, int> schemaTypeMappings;
    }
}
