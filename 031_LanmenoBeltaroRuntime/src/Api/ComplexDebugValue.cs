using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Runtime.API
{
    [Serializable]
    public class ComplexDebugValue : DebugValue
    {
        private DebugValue[] properties;

        public ComplexDebugValue(string name, object value, bool isDummy = false) : base(name)
        {
            if (!isDummy)
                CreateProperties(value);
            else
                properties = new DebugValue[] { };
        }

        /// <summary>Gets the properties of the complex value.</summary>
        public DebugValue[] Properties { get { return properties; } }

        /// <summary>The number of items in the enumerable.</summary>
        /// <remarks>
        /// This is only used to get the count of items when the complex variable is an enumerable.
        /// </remarks>
        public int EnumerableCount { get; private set; }

        /// <summary>
        /// Creates the property debug values for complex values.
        /// </summary>
        /// <remarks>
        /// For JSON collections (i.e. collections that have string keys) then the keys are returned instead of the index for an IEnumerable/IList/IDictionary.
        /// If the complex variable is not a collection then the properties are returned instead.
        /// </remarks>
        private void CreateProperties(object complexValue)
        {
            var propertyList = new List<DebugValue>();

            // Special cases: enumerables/collections/dictionaries.

            // JSON collections (i.e. collections that have string keys), the indexer is the string key as it is a dictionary.
            if (complexValue is IDictionary<string, object>)
            {
                var complexCollection = complexValue as IDictionary<string, object>;
                foreach (string key in complexCollection.Keys)
                {
                    var dataValue = complexCollection[key];
                    // If the data item is not a delegate then add it to the properties.
                    if (dataValue == null || dataValue.GetType().BaseType == null || (dataValue.GetType().BaseType != typeof(Delegate) && !dataValue.GetType().BaseType.IsSubclassOf(typeof(Delegate))))
                        propertyList.Add(Create(key, dataValue, true));
                }

            }
            else if (complexValue is IEnumerable)
            {
                var enumerable = complexValue as IEnumerable;
                var count = 0;
                foreach (var item in enumerable)
                {
                    // If there are more than 100 records then stop collecting child items.
                    if (count < 100)
                        propertyList.Add(Create($"{ItemNamePrefix}{count + 1}", item, true));
                    count++;
                }
                // Record the total number of items for information purposes.
                EnumerableCount = count;
            }
            // Otherwise it will be an object with properties, so yield each readable property.
            else
            {
                // Indexed properties are readable too, but GetValue without index arguments throws
                // for them.
                foreach (var property in complexValue.GetType().GetProperties().Where(PropertyIsReadable).Where(p => p.GetIndexParameters().Length == 0))
                {
                    propertyList.Add(Create(property.Name, property.GetValue(complexValue, null), true));
                }
            }
            properties = propertyList.ToArray();
        }

        /// <summary>
        /// Checks if the specified property is accessible.
        /// </summary>
        /// <param name="property">The property to check.</param>
        /// <returns>
        /// <c>true</c> if the property has a public getter; otherwise, <c>false</c>.
        /// </returns>
        private static bool PropertyIsReadable(System.Reflection.PropertyInfo property)
        {
            // Properties with a private or missing getter are skipped so reading them cannot fail
            // on access.
            return property.GetMethod != null && property.GetMethod.IsPublic;
        }
    }
}
