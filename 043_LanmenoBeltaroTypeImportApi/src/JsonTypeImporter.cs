/*
 * Infers custom types from a sample JSON document rather than a schema. GetImportInfo accepts an
 * object root, or an array root whose representative item is an object. CreateFromData repeats
 * that selection and walks the sample with CreateFromJsonData and CreateType to fill the base
 * class's type and mapping tables. It then merges structurally duplicate complex types, converts
 * the tables from the root entry and rebinds custom type references. Each value's JSON kind
 * decides its type, and each array is typed from one representative element.
 */
using System;
using System.Linq;
using System.Text.Json;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.TypeImport.Interfaces;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    class JsonTypeImporter : TypeImporter
    {
        public JsonTypeImporter(string desiredName, string? data, Func<string, bool, string> getUniqueName) : base(desiredName, data, getUniqueName)
        {
        }

        public override ImportInfo GetImportInfo()
        {
            try
            {
                if (!JsonHelpers.IsValidJson(data!, out var root))
                {
                    return ImportInfo.ForError("Data is not valid JSON.");
                }

                // A root array stands for its representative element. Example: [1, 2] yields the
                // number 1 and is rejected, while [{"a":1},{"a":1,"b":2}] yields the second
                // object.
                if (root.ValueKind == JsonValueKind.Array)
                {
                    root = GetArrayItemWithMostProperties(root);

                    if (root.ValueKind != JsonValueKind.Object)
                    {
                        return ImportInfo.ForError("Items in list must be a complex type.");
                    }
                }

                return ImportInfo.ForDataType(DataType.JsonData);
            }
            catch (Exception ex)
            {
                // Parse failures and other exceptions become an error result instead of
                // propagating.
                return ImportInfo.ForError(ex.Message);
            }
        }

        public override CustomType[] CreateFromData()
        {
            var importInfo = GetImportInfo();

            if (!importInfo.CanCreate)
                throw new Exception(importInfo.Error!);

            // Elements read from the document stay valid only until it is disposed; the using
            // declaration keeps it alive until the method returns.
            using var json = JsonDocument.Parse(data!);

            var root = json.RootElement;
            if (root.ValueKind == JsonValueKind.Array)
                root = GetArrayItemWithMostProperties(root);

            // The root entry is created first and so gets key 0. MergeDuplicateTypes must run
            // before CreateCustomTypes, because conversion follows the remapped mappings and
            // mergedTypeKeys.
            CreateFromJsonData(string.IsNullOrEmpty(desiredName) ? "Type" : desiredName, string.Empty, root, false);
            MergeDuplicateTypes();
            CreateCustomTypes();
            RefreshCustomTypeReferences();

            return customTypes.Values.ToArray();
        }

        /// <summary>
        /// Adds the complex entry before its properties, so its key is lower than those of its
        /// property types. Nested names come from the raw JSON name under the parent's final name.
        /// Example: "Order" with property "lines" seeds "Order_lines".
        /// </summary>
        private int CreateFromJsonData(string name, string baseName, JsonElement token, bool allowNameWithoutSeed)
        {
            if (token.ValueKind != JsonValueKind.Object)
                throw new Exception($"Token must be of type object. Current type is [{token.ValueKind}].");

            var complexType = new ComplexType(GetUniqueName(name, baseName, allowNameWithoutSeed));
            var key = AddTypeEntry(complexType);
            var nameUtility = Resolver.Get<INameUtility>();

            foreach (var property in token.EnumerateObject())
            {
                var validName = nameUtility.GetValidName(property.Name);

                var typeMappingKey = CreateType(property.Value, property.Name, complexType.Name);

                var complexTypeProperty = new ComplexTypeProperty(validName, AddPropertyTypeMappingEntry(typeMappingKey));

                complexType.Properties.Add(complexTypeProperty);
            }

            return key;
        }

        /// <summary>
        /// A string that TryGetDateTime accepts becomes DateTime, and any other string becomes
        /// string. A number that fits Int64 becomes long (3); otherwise it becomes double (3.5).
        /// Null becomes string, an array becomes a list of its representative element's type, and
        /// an object becomes a nested complex type.
        /// </summary>
        private int CreateType(JsonElement token, string propertyName, string baseName)
        {
            switch (token.ValueKind)
            {
                case JsonValueKind.String:
                    if (token.TryGetDateTime(out _))
                        return AddTypeEntry(new SimpleType(typeof(DateTime)));
                    return AddTypeEntry(new SimpleType(typeof(string)));
                case JsonValueKind.False:
                case JsonValueKind.True:
                    return AddTypeEntry(new SimpleType(typeof(bool)));
                case JsonValueKind.Number:
                    if (token.TryGetInt64(out _))
                        return AddTypeEntry(new SimpleType(typeof(long)));
                    return AddTypeEntry(new SimpleType(typeof(double)));
                case JsonValueKind.Null:
                    return AddTypeEntry(new SimpleType(typeof(string)));
                case JsonValueKind.Array:
                    var key = CreateType(GetArrayItemWithMostProperties(token), propertyName, baseName);
                    return AddTypeEntry(new ListType(key));
                case JsonValueKind.Object:
                    return CreateFromJsonData(propertyName, baseName, token, true);
                default:
                    throw new NotImplementedException($"Cannot process type [{token.ValueKind}].");
            }
        }

        /// <summary>
        /// If any element is not an object, the first element is returned. Otherwise the object
        /// with the most properties is returned, and the earliest one wins a tie because the
        /// ordering is stable. Only that element's properties shape the type. An empty array yields
        /// a parsed JSON string element, which CreateType handles in its String case.
        /// </summary>
        private static JsonElement GetArrayItemWithMostProperties(JsonElement arrayElement)
        {
            if (arrayElement.GetArrayLength() == 0)
                return JsonSerializer.Deserialize<JsonElement>("\"\"");

            var arrayEnumerator = arrayElement.EnumerateArray();

            if (!arrayEnumerator.All(a => a.ValueKind == JsonValueKind.Object))
                return arrayEnumerator.First();

            return arrayEnumerator.OrderByDescending(o => o.EnumerateObject().Count()).First();
        }
    }
}
