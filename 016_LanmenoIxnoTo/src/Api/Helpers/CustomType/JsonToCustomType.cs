/*
 * Infers a set of custom types from a JSON sample by walking its root object (or the richest
 * object in a root array) and recursing into each property value. Strings, numbers, booleans and
 * nulls become simple types, nested objects become complex types, and arrays become list types
 * whose element type comes from one representative item. The walk fills the base class's type
 * entries, and then the merge, create and reference-refresh steps run in that fixed order to
 * produce the result array.
 */
using System;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using System.Linq;
using System.Text.Json;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType
{
    /// <summary>
    /// Class to create CustomTypes from JSON.
    /// </summary>
    internal class JsonToCustomType : DataTypeToCustomType
    {
        public JsonToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName) : base(desiredName, data, getUniqueName)
        { }

        /// <summary>
        /// Determines whether this instance can create from data.
        /// </summary>
        /// <returns>
        /// <c>True</c> if this instance can create from data; otherwise, <c>false</c>.
        /// </returns>
        public override DataResult CanCreateFromData()
        {
            var dataResult = new DataResult();
            try
            {
                // The parse yields the root element for the array check below; a parse failure
                // returns early with CanCreate still false.
                if (!JsonHelpers.IsValidJson(data, out JsonElement token))
                {
                    dataResult.Error = "Data is not valid JSON.";
                    return dataResult;
                }

                dataResult.DataType = Data.JsonData;

                // A root array is accepted only if its chosen representative item is an object;
                // e.g. [1, 2] picks 1 and fails, and [] picks an empty string element and fails
                // too.
                if (token.ValueKind == JsonValueKind.Array) //verify array type is compatible with creating a type if just an array
                {
                    token = GetArrayItemWithMostProperties(token);
                    if (token.ValueKind != JsonValueKind.Object)
                    {
                        dataResult.Error = "Items in list must be a complex type.";
                        return dataResult;
                    }
                }
                dataResult.CanCreate = true;
            }
            catch (Exception ex)
            {
                dataResult.CanCreate = false;
                dataResult.Error = ex.Message;
            }
            return dataResult;
        }

        /// <summary>
        /// Creates the type from data.
        /// </summary>
        /// <returns></returns>
        public override Beltaro.Domain.CustomType[] CreateFromData()
        {
            // Validation runs again here, so calling this on bad data throws with the same error
            // text that CanCreateFromData reports.
            var dataResult = CanCreateFromData();
            if (!dataResult.CanCreate)
            {
                throw new Exception(dataResult.Error);
            }
            // The document is parsed again because the element found during validation is not
            // kept; the using declaration keeps the document alive until the walk below has
            // finished.
            using var jsonDoc = JsonDocument.Parse(data);

            var token = jsonDoc.RootElement;
            if (token.ValueKind == JsonValueKind.Array)
            {
                token = GetArrayItemWithMostProperties(token);
            }
            // The root falls back to the name "Type" and has no base name; it passes false for
            // allowNameWithoutSeed, while nested objects pass true.
            CreateFromJsonData(string.IsNullOrEmpty(desiredName) ? "Type" : desiredName, string.Empty, token, false);
            // These steps run in this order only after every entry has been added by the recursive
            // walk.
            MergeDuplicateTypes(false);
            CreateCustomTypes();
            RefreshCustomTypeReferences();

            return customTypes.Values.ToArray();
        }

        /// <summary>
        /// Adds the complex type's entry before visiting its properties, so the parent's key is
        /// known before any child entries exist. Returns that key, which callers wrap in a property
        /// mapping or list.
        /// </summary>
        private int CreateFromJsonData(string name, string baseName, JsonElement token, bool allowNameWithoutSeed)
        {
            if (token.ValueKind != JsonValueKind.Object)
            {
                throw new Exception($"Token must be of type object. Current type is [{token.ValueKind}].");
            }

            var current = new ComplexType(GetUniqueName(name, baseName, allowNameWithoutSeed));
            int key = AddTypeEntry(current);
            var nameUtility = Resolver.Get<Beltaro.Interfaces.Plugin.Types.INameUtility>();
            foreach (var prop in token.EnumerateObject())
            {
                var validPropertyName = nameUtility.GetValidName(prop.Name);
                // The raw JSON name, not the cleaned one, becomes the name for a nested type, with
                // the parent's name as its base.
                var index = CreateType(prop.Value, prop.Name, current.Name);

                var property = new ComplexTypeProperty(validPropertyName, AddPropertyTypeMappingEntry(index));

                current.Properties.Add(property);
            }
            return key;
        }

        private int CreateType(JsonElement token, string propertyName, string baseName)
        {
            switch (token.ValueKind)
            {
                case JsonValueKind.String:
                    // A string that TryGetDateTime accepts becomes DateTime; any other string
                    // stays string.
                    return token.TryGetDateTime(out _) ? AddTypeEntry(new SimpleType(typeof(DateTime))) : AddTypeEntry(new SimpleType(typeof(string)));
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return AddTypeEntry(new SimpleType(typeof(bool)));
                case JsonValueKind.Number:
                    // 42 fits Int64 and becomes long; 4.5 or 1e3 fail TryGetInt64 and become
                    // double.
                    return token.TryGetInt64(out _) ? AddTypeEntry(new SimpleType(typeof(long))) : AddTypeEntry(new SimpleType(typeof(double)));
                case JsonValueKind.Null:
                    // A null value gives no type information, so it is treated as string.
                    return AddTypeEntry(new SimpleType(typeof(string)));
                case JsonValueKind.Array:
                    // An empty array yields an empty string element, so [] becomes a list of
                    // string.
                    var index = CreateType(GetArrayItemWithMostProperties(token), propertyName, baseName);
                    return AddTypeEntry(new ListType(index));
                case JsonValueKind.Object:
                    return CreateFromJsonData(propertyName, baseName, token, true);
                default:
                    // Only the Undefined kind reaches this branch.
                    throw new NotImplementedException($"Cannot process type [{token.ValueKind}].");
            }
        }

        private static JsonElement GetArrayItemWithMostProperties(JsonElement arrayElement)
        {
            // Returns a parsed empty JSON string as a placeholder element, because the caller
            // needs an element to type.
            if (arrayElement.GetArrayLength() == 0)
            {
                return JsonSerializer.Deserialize<JsonElement>("\"\"");
            }

            var arrayEnumerator = arrayElement.EnumerateArray();

            // A mixed array such as [1, {"a":2}] takes the first item, here the number 1.
            if (!arrayEnumerator.All((element) => { return element.ValueKind == JsonValueKind.Object; }))
            {
                return arrayEnumerator.First();
            }

            // OrderByDescending is a stable sort, so among items with equal property counts the
            // earliest one wins.
            return arrayEnumerator.OrderByDescending(o => o.EnumerateObject().Count()).First();
        }
    }
}
