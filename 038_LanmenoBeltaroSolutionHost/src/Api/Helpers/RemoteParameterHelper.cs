using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.SolutionHost.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanmeno.Beltaro.Runtime.API;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    /// <summary>
    /// Helper class to convert between arrays of parameter descriptors and remote parameters.
    /// </summary>
    internal static class RemoteParameterHelper
    {
        /// <summary>
        /// Convert a value from its remote representation to its actual type.
        /// </summary>
        /// <param name="parameter">Parameter to perform converstion on</param>
        /// <param name="value">Value to convert</param>
        /// <returns>If the remote value is valid, returns the value of the correct type. Otherwise, an exception is thrown.</returns>
        internal static object ConvertFromActualType(this RemoteParameter parameter, object value)
        {
            // Only strings are converted; null and values that already have a type are returned as
            // they are.
            if (value == null || !(value is string))
            {
                return value;
            }

            string valueStr = (string)value;

            if (parameter.IsCustom || parameter.IsCollection)
            {
                // Custom and collection parameters become dictionaries or lists when the string is
                // JSON; otherwise the original string is returned.
                return ConvertJsonToObjectDictionary(valueStr);
            }

            Type compiledType = Type.GetType(parameter.CompiledTypeName);

            // A List<byte> parameter is sent as Base64 but returned here as a byte[].
            if (compiledType == typeof(List<byte>))
            {
                return Convert.FromBase64String(valueStr);
            }
            else if (compiledType == typeof(DateTime))
            {
                // Dates must use this exact layout, for example "2020/01/31 13:05:00.250".
                return ParameterConversionHelper.ConvertToDateTime(valueStr, "yyyy/MM/dd HH:mm:ss.fff", parameter.Name);
            }
            else
            {
                return ParameterConversionHelper.ConvertToType(valueStr, parameter.Name, parameter.CompiledTypeName);
            }
        }
        
        /// <summary>
        /// Create an array of RemoteParameter instances from an array of ParameterDescriptor instances.
        /// </summary>
        /// <param name="parameters">Parameter descriptors to convert</param>
        /// <returns>Returns an array of equivalent remote parameters</returns>
        internal static RemoteParameter[] Create(ParameterDescriptor[] parameters)
        {
            // Recurses into nested Parameters, so every level of descriptor must have a non-null
            // Parameters array.
            return parameters.Select(parameter => new RemoteParameter()
            {
                Name = parameter.Name,
                CompiledName = parameter.CompiledName,
                TypeName = parameter.TypeName,
                CompiledTypeName = parameter.CompiledTypeName,
                DefaultValue = parameter.DefaultValue,
                Parameters = Create(parameter.Parameters),
                IsCustom = parameter.IsCustom,
                IsCollection = parameter.IsCollection
            }).ToArray();
        }

        /// <summary>
        /// Checks if the object value is json. If it is json, convert to a dictionary.
        /// </summary>
        /// <param name="value">Object that may be json</param>
        /// <returns>Cleansed object value</returns>
        private static object ConvertJsonToObjectDictionary(string value)
        {
            // The check is on the first character only, with no trimming, so JSON with leading
            // whitespace is returned as a plain string.
            if (value.StartsWith("{") || value.StartsWith("["))
            {
                try
                {
                    var jsonObject = JsonConvert.DeserializeObject(value);

                    if (jsonObject is JObject)
                    {
                        return ConvertJsonDataToObjectDictionary(jsonObject as JObject);
                    }
                    else if (jsonObject is JArray)
                    {
                        return ConvertJsonArrayToObject(jsonObject as JArray);
                    }
                }
                catch
                {
                    // Text that looks like JSON but fails to parse is returned unchanged rather
                    // than throwing.
                    return value;
                }
            }

            return value;
        }

        /// <summary>
        /// Convert a json object to an object dictionary.
        /// </summary>
        /// <param name="jsonObject">A json data object</param>
        /// <returns>Json data object as an object dictionary</returns>
        private static Dictionary<string, object> ConvertJsonDataToObjectDictionary(JObject jsonObject)
        {
            var dictionary = new Dictionary<string, object>();

            foreach (var data in jsonObject)
            {
                if (data.Value is JObject)
                {
                    dictionary.Add(data.Key, ConvertJsonDataToObjectDictionary(data.Value as JObject));
                }
                else if (data.Value is JArray)
                {
                    dictionary.Add(data.Key, ConvertJsonArrayToObject(data.Value as JArray));
                }
                else
                {
                    // Any remaining token is expected to be a JValue. JSON keys are unique in a
                    // JObject, so Add does not meet duplicates.
                    dictionary.Add(data.Key, (data.Value as JValue).Value);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Convert a json array to a dictionary list.
        /// </summary>
        /// <param name="jsonArray">A json data array</param>
        /// <returns>Json data array as a dictionary list</returns>
        private static List<object> ConvertJsonArrayToObject(JArray jsonArray)
        {
            var dictionaryList = new List<object>();

            foreach (var data in jsonArray)
            {
                if (data is JObject)
                {
                    dictionaryList.Add(ConvertJsonDataToObjectDictionary(data as JObject));
                }
                else if (data is JArray)
                {
                    dictionaryList.Add(ConvertJsonArrayToObject(data as JArray));
                }
                else if (data is JValue)
                {
                    // Tokens of any other kind are dropped without notice.
                    dictionaryList.Add((data as JValue).Value);
                }
            }

            return dictionaryList;
        }
    }
}
