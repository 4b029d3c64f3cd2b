using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanmeno.IxnoTo.API.Debug
{
    /// <summary>
    /// Represents a complex debug value.
    /// </summary>
    [Serializable]
    public class ComplexDebugValue : DebugValue
    {
        /// <summary>
        /// Initializes a new instance of the ComplexDebugValue class.
        /// </summary>
        /// <param name="name">The name of the debug value.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="largeStringDebugValuesToAddTo">
        /// The collection that any large debug values should be added to (largeStringDebugValuesToAddTo)
        /// for use with copying large values to the clipboard.
        /// </param>
        /// <param name="isDummy">Indicates that the ComplexDebugValue to create is a dummy creation
        /// intended to prevent call recursion during identification of all debug items for copying to
        /// the clipboard.</param>
        public ComplexDebugValue(string name, object value,
            Dictionary<string, string> largeStringDebugValuesToAddTo, bool isDummy = false) : base(name)
        {
            // Dummy instances carry an empty Properties array and never expand, which stops
            // recursion into nested complex values.
            if (!isDummy)
            {
                CreateProperties(value, name, largeStringDebugValuesToAddTo);
            }
            else
                Properties = new DebugValue[] { };
        }

        /// <summary>
        /// Gets the properties of the complex debug value.
        /// </summary>
        public DebugValue[] Properties { get; private set; }
        /// <summary>
        /// Gets the total item count of the complex debug value IEnumerable object.
        /// This is a separate count and relates to the full size of the IEnumerable - the
        /// Properties array is limited in size to 100 items.
        /// </summary>
        public int EnumerableCount { get; private set; }

        /// <summary>
        /// Builds one level of children only: every child is created as a dummy, so nested complex
        /// children show no properties of their own.
        /// </summary>
        private void CreateProperties(object complexValue, string parentId, Dictionary<string, string> largeStringDebugValuesToAddTo)
        {
            List<DebugValue> properties = new List<DebugValue>();
            if (complexValue is IEnumerable)
            {
                var enumerableObj = complexValue as IEnumerable;
                int i = 0;
                foreach (var item in enumerableObj)
                {
                    // Enumeration continues past the cap only to count; items after the 100th are
                    // walked but not captured.
                    if (i < DebugValue.MaxListItems)
                    {
                        // Names are 1-based: index 0 becomes "Item1".
                        string propertyName = $"{DebugValue.ItemNamePrefix}{i + 1}";
                        // The first creation of this object is a dummy creation intended to prevent call recursion during identification
                        // of all debug items for copying to the clipboard
                        var propertyValue = DebugValue.Create(propertyName, item, largeStringDebugValuesToAddTo,
                                                              true, parentId + "_" + propertyName);
                        properties.Add(propertyValue);
                    }
                    i++;
                }
                // For a list of 250 items, Properties holds 100 entries and EnumerableCount is
                // 250.
                this.EnumerableCount = i;
            }
            else
            {
                // A null complex value cannot reach here from Create, since null is classed as
                // simple.
                var complexType = complexValue.GetType();
                // Only properties with a public getter are read; indexed properties would throw on
                // GetValue without arguments.
                var readableProperties = complexType.GetProperties().Where(PropertyIsReadable);

                foreach (var property in readableProperties)
                {
                    // The first creation of this object is a dummy creation intended to prevent call recursion during identification
                    // of all debug items for copying to the clipboard
                    var propertyValue = DebugValue.Create(property.Name, property.GetValue(complexValue), largeStringDebugValuesToAddTo,
                                                          true, complexType.Name + "_" + property.Name);
                    properties.Add(propertyValue);
                }    
            }
            Properties = properties.ToArray();
        }

        private static bool PropertyIsReadable(PropertyInfo property) =>
            property.GetMethod != null && property.GetMethod.IsPublic && property.GetIndexParameters().Length == 0;
    }
}
