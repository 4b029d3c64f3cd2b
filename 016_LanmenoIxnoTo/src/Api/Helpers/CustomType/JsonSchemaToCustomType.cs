/*
 * Builds CustomTypes from a JSON Schema document parsed with NJsonSchema. CreateFromData checks
 * the input, unwraps a root array, and builds the root object first so that it lands at type key
 * 0, which CreateCustomTypes requires. CreateFromSchemaData and CreateType then recurse through
 * properties, arrays, $ref targets and oneOf choices, adding each item to the base class's types
 * and property mappings. schemaTypeMappings lets a referenced schema that has already been built
 * be reused, which also ends recursion through self-referencing definitions. The base class then
 * turns the collected entries into CustomTypes and rewires their references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using TypeResolver = Lanmeno.Beltaro.AssemblyResolution.Resolver;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using NJsonSchema;
using NJsonSchema.References;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType
{
    /// <summary>
    /// Converts a JSON Schema document to CustomTypes.
    /// </summary>
    internal class JsonSchemaToCustomType : DataTypeToCustomType
    {
        #region Fields

        /// <summary>
        /// Maps the hash code of a schema object to the type entry key of the complex type built
        /// from it.
        /// </summary>
        private readonly Dictionary<int, int> schemaTypeMappings;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonSchemaToCustomType" /> class.
        /// </summary>
        /// <param name="desiredName">Desired name of the type.</param>
        /// <param name="data">The JSON Schema from which CustomTypes will get generated.</param>
        /// <param name="getUniqueName">The function to get unique name of type.</param>
        public JsonSchemaToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName)
            : base(desiredName, data, getUniqueName)
        {
            schemaTypeMappings = new Dictionary<int, int>();
        }

        /// <summary>
        /// Generates CustomTypes based on the specified data.
        /// </summary>
        /// <returns>The generated CustomTypes.</returns>
        /// <exception cref="Exception">Thrown the if data is not a supported type.</exception>
        public override Domain.CustomType[] CreateFromData()
        {
            var result = CanCreateFromData();
            if (!result.CanCreate)
            {
                throw new Exception(result.Error);
            }

            // Result blocks until the asynchronous parse finishes, so a parse failure surfaces as
            // an exception at this call.
            var schema = JsonSchema.FromJsonAsync(data, CancellationToken.None).Result;
            // A root array is unwrapped to its item schema, so the root type at key 0 describes
            // one element; an item that is a $ref is read from the definition it names.
            if(schema.Type == JsonObjectType.Array)
            {
                schema = schema.Item;
                if (schema.HasReference)
                {
                    schema = schema.Reference;
                }
            }
            // The root is named Type when no name is given; the empty base name leaves it
            // unprefixed, and false is passed for allowNameWithoutSeed, unlike nested types.
            CreateFromSchemaData(string.IsNullOrEmpty(desiredName) ? "Type" : desiredName, string.Empty, schema, false);
            CreateCustomTypes();
            RefreshCustomTypeReferences();
            return customTypes.Values.ToArray();
        }

        /// <summary>
        /// Determines whether CustomTypes can be created from the data specified.
        /// </summary>
        /// <returns>The CanCreate and error if data type is not supported.</returns>
        public override DataResult CanCreateFromData()
        {
            var result = new DataResult();
            try
            {
                if (!JsonHelpers.IsValidJson(data))
                {
                    result.Error = "Data is not valid JSON.";
                    return result;
                }
                // Only a literal $schema substring marks the JSON as a schema; without it
                // CanCreate stays false and Error stays empty.
                if (!data.Contains("$schema"))
                {
                    return result;
                }
                result.DataType = Data.JsonSchema;
                result.CanCreate = true;
            }
            catch (Exception ex)
            {
                result.CanCreate = false;
                result.Error = ex.Message;
            }
            return result;
        }

        private int CreateFromSchemaData(string name, string baseName, JsonSchema schema, bool allowNameWithoutSeed)
        {
            var nameUtility = TypeResolver.Get<INameUtility>();
            var complexType = new ComplexType(GetUniqueName(name, baseName, allowNameWithoutSeed));
            var typeEntryKey = AddTypeEntry(complexType);
            // The schema is registered before its properties are walked, so a $ref back to it from
            // inside finds this entry instead of building the type again.
            schemaTypeMappings.Add(schema.GetHashCode(), typeEntryKey);
            foreach (var schemaProperty in schema.Properties.Values)
            {
                // The cleaned name is used for the property, while the raw schema name is what
                // seeds any nested type name.
                var propertyName = nameUtility.GetValidName(schemaProperty.Name);
                // The parent's final name becomes the base, so an object property address under a
                // root named Type is requested as Type_address.
                var typeKey = CreateType(schemaProperty, schemaProperty.Name, complexType.Name);
                var property = new ComplexTypeProperty(propertyName, AddPropertyTypeMappingEntry(typeKey));
                complexType.Properties.Add(property);
            }
            return typeEntryKey;
        }

        private int CreateType(JsonSchema property, string propertyName, string baseName)
        {
            // Flags are checked in this order, so a union such as String|Null becomes string, and
            // Integer|Number becomes long rather than double.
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

            if (property.Type.HasFlag(JsonObjectType.Array))
            {
                // Only a single item schema, or an Items list of exactly one, gives an element
                // type; any other array falls through to the exception.
                int? typeEntryKey = null;
                if (property.Item != null)
                {
                    typeEntryKey = CreateType(property.Item, propertyName, baseName);
                }
                else if (property.Items != null && property.Items.Count == 1)
                {
                    typeEntryKey = CreateType(property.Items.ElementAt(0), propertyName, baseName);
                }

                if (typeEntryKey.HasValue)
                {
                    return AddTypeEntry(new ListType(typeEntryKey.Value));
                }
            }
            else if (property.Type.HasFlag(JsonObjectType.Object))
            {
                // An inline object becomes its own complex type, named from the property under the
                // parent's name, with the unseeded name allowed.
                return CreateFromSchemaData(propertyName, baseName, property, true);
            }
            else if (property.Type.HasFlag(JsonObjectType.None))
            {
                // None is zero and HasFlag of zero is always true, so this branch takes every type
                // not matched above, such as a bare $ref or a oneOf with no type of its own.
                if (property.HasReference)
                {
                    var hash = property.Reference.GetHashCode();
                    if (schemaTypeMappings.ContainsKey(hash))
                    {
                        return schemaTypeMappings[hash];
                    }
                    // A reference to a concrete non-object type, such as a string definition, is
                    // typed directly instead of becoming a complex type.
                    if (property.Reference.Type != JsonObjectType.None && !property.Reference.Type.HasFlag(JsonObjectType.Object))
                    {
                        return CreateType(property.Reference, propertyName, baseName);
                    }
                    // A referenced object is named after its definition key rather than after the
                    // property that uses it.
                    return CreateFromSchemaData(GetDefinitionName(property.Reference), baseName, property.Reference, true);
                }

                // A nullable wrapper is reduced to its one real alternative; any other oneOf shape
                // falls through to the exception.
                if (HasSingleOneOfSchema(property.OneOf, out var subSchema))
                {
                    return CreateType(subSchema, propertyName, baseName);
                }
            }

            throw new NotImplementedException($"Cannot process type [{property.Type}] for property [{propertyName}].");
        }

        private static bool HasSingleOneOfSchema(ICollection<JsonSchema> oneOfSchemas, out JsonSchema oneOfSchema)
        {
            var schemas = oneOfSchemas ?? new JsonSchema[] { };
            // Selects schemas whose type is exactly Null: one flag set, and that flag is Null. For
            // oneOf of a null schema and a $ref, the $ref has type None, so it is the one
            // remaining schema and is returned.
            var customConverter = schemas.Where(s => SingleEnumValueSelected(s.Type) && s.Type.HasFlag(JsonObjectType.Null));
            var otherSchemas = schemas.Except(customConverter).ToList();
            if (otherSchemas.Count == 1)
            {
                oneOfSchema = otherSchemas[0];
                return true;
            }
            oneOfSchema = null;
            return false;
        }

        private static string GetDefinitionName(JsonSchema schema)
        {
            foreach (var definition in (schema.FindParentDocument() as JsonSchema)?.Definitions)
            {
                // Matches by instance, since a resolved reference is the very schema object stored
                // in the parent document's definitions.
                if (ReferenceEquals(definition.Value, schema))
                {
                    return definition.Key;
                }
            }
            throw new Exception("Cannot locate definition for schema.");
        }

        private static bool SingleEnumValueSelected(JsonObjectType type)
        {
            var value = (int)type;
            // A nonzero value is a power of two when clearing its lowest set bit leaves zero: 4 &
            // 3 is 0, so true; 6 & 5 is 4, so false.
            return (value != 0) && ((value & (value - 1)) == 0);
        }
    }
}
