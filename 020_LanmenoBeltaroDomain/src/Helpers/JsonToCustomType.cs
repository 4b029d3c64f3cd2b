/*
 * Infers a set of custom types from a JSON sample. CanCreateFromData only checks that the text
 * parses and that the root, or the chosen item of a root array, is an object. CreateFromData walks
 * the object tree: CreateFromJsonData registers one complex type per object, and CreateType maps
 * each property value to a simple, list or nested complex type. Types are linked through the
 * integer indexes that AddTypeEntry returns. After the walk, the base-class passes
 * MergeDuplicateTypes, CreateCustomTypes and RefreshCustomTypeReferences run in that order, and
 * the contents of customTypes are returned.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal class JsonToCustomType : DataTypeToCustomType
    {
        public JsonToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName) : base(desiredName, data, getUniqueName) { }
        public override DataResult CanCreateFromData()
        {
            var result = new DataResult();
            try
            {
                JToken token;

                // When the JSON is invalid, the result is returned with CanCreate false and
                // DataType left unset.
                if (!JsonHelpers.IsValidJson(data, out token))
                {
                    result.Error = string.Format("Data is not valid JSON.");
                    return result;
                }

                result.DataType = Data.JsonData;

                // A root array is judged by one representative item. For example, [1,2] yields the
                // integer 1 and fails, and [] yields an empty string value and also fails.
                if (token.Type == JTokenType.Array)
                {
                    token = GetArrayItemWithMostProperties((JArray)token);

                    if (token.Type != JTokenType.Object)
                    {
                        result.Error = "Items in list must be a complex type.";
                        return result;
                    }
                }
                result.CanCreate = true;
            }
            catch (Exception ex)
            {
                // Any exception during the check is reported as a failed result rather than
                // thrown.
                result.CanCreate = false;
                result.Error = ex.Message;
            }
            return result;
        }

        public override CustomType[] CreateFromData()
        {
            // The check is run again here, so invalid data throws with the same message
            // CanCreateFromData would report.
            var result = CanCreateFromData();
            if (!result.CanCreate)
            {
                throw new Exception(result.Error);
            }

            // The token parsed during validation is not kept, so the data is parsed a second time.
            JToken token = JsonConvert.DeserializeObject<JToken>(data);

            if (token.Type == JTokenType.Array)
            {
                token = GetArrayItemWithMostProperties((JArray)token);
            }

            // An empty or null desiredName falls back to "Type". The root passes false for
            // allowNameWithoutSeed, while nested objects pass true from CreateType.
            CreateFromJsonData(string.IsNullOrEmpty(desiredName) ? "Type" : desiredName, string.Empty, token, false);

            MergeDuplicateTypes(false);

            CreateCustomTypes();

            RefreshCustomTypeReferences();

            return customTypes.Values.ToArray();
        }

        /// <summary>
        /// The complex type is registered before its properties are processed, and the returned
        /// index is what parent properties and list types refer to. Each property name is cleaned
        /// with Names.GetValidName, but the raw name is passed on as the name of any nested type,
        /// with this type's name as baseName.
        /// </summary>
        private int CreateFromJsonData(string name, string baseName, JToken token, bool allowNameWithoutSeed)
        {
            if (token.Type != JTokenType.Object)
            {
                throw new Exception(string.Format("Token must be of type object. Current type is [{0}].", token.Type));
            }
            
            var complexType = new ComplexType(GetUniqueName(name, baseName, allowNameWithoutSeed));

            var typeMappingIndex = AddTypeEntry(complexType);

            foreach (var property in ((JObject)token).Properties())
            {
                var validPropertyName = Names.GetValidName(property.Name);
                var propertyTypeMappingIndex = CreateType(property.Value, property.Name, complexType.Name);
                var complexTypeProperty = new ComplexTypeProperty(validPropertyName, AddPropertyTypeMappingEntry(propertyTypeMappingIndex));
                complexType.Properties.Add(complexTypeProperty);
            }

            return typeMappingIndex;
        }

        /// <summary>
        /// Returns a type-entry index. Null values become string and integers become long. Arrays
        /// recurse on the representative item: [{"a":1},{"a":1,"b":2}] picks the second object and
        /// gives a list of a complex type with a and b. An empty array gives a list of string, and
        /// nested arrays give lists of lists. Token types not listed reach the default branch and
        /// throw.
        /// </summary>
        private int CreateType(JToken token, string propertyName, string baseName)
        {
            switch (token.Type)
            {
                case JTokenType.String:
                    return AddTypeEntry(new SimpleType(typeof(string)));
                case JTokenType.Boolean:
                    return AddTypeEntry(new SimpleType(typeof(bool)));
                case JTokenType.Integer:
                    return AddTypeEntry(new SimpleType(typeof(long)));
                case JTokenType.Float:
                    return AddTypeEntry(new SimpleType(typeof(double)));
                case JTokenType.Date:
                    return AddTypeEntry(new SimpleType(typeof(DateTime)));
                case JTokenType.Null:
                    return AddTypeEntry(new SimpleType(typeof(string)));
                case JTokenType.Array:
                    var arrayItemTypeMappingIndex = CreateType(GetArrayItemWithMostProperties((JArray)token), propertyName, baseName);
                    return AddTypeEntry(new ListType(arrayItemTypeMappingIndex));
                case JTokenType.Object:
                    return CreateFromJsonData(propertyName, baseName, token, true);
                default:
                    throw new NotImplementedException(string.Format("Cannot process type [{0}].", token.Type));
            }
        }
        /// <summary>
        /// The largest item is chosen only when every item is an object. Mixed or scalar arrays use
        /// the first item. Because OrderByDescending is stable, the earliest item wins when
        /// property counts tie.
        /// </summary>
        private static JToken GetArrayItemWithMostProperties(JArray array)
        {
            if (!array.Any())
            {
                return new JValue(string.Empty);
            }

            if (array.All(a => a.Type == JTokenType.Object))
            {
                return array.Cast<JObject>().OrderByDescending(jo => jo.Properties().Count()).First();
            }

            return array.First();
        }
    }
}
