using Newtonsoft.Json;
using Lanmeno.IxnoTo.API.Extensions;
using Lanmeno.Beltaro.Runtime.API.Exceptions;
using Lanmeno.Beltaro.Runtime.SDK.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Lanmeno.IxnoTo.API.Debug
{
    /// <summary>
    /// The base abstract class for a debug value.
    /// </summary>
    [Serializable]
    public abstract class DebugValue
    {
        /// <summary>
        /// Child items of an enumerable are named by this prefix plus a 1-based index, so the first
        /// item is "Item1".
        /// </summary>
        public const string ItemNamePrefix = "Item";
        /// <summary>
        /// Caps how many enumerable items become child debug values; the full count is still
        /// reported separately.
        /// </summary>
        public const int MaxListItems = 100;

        /// <summary>
        /// Initializes a new instance of the class with a name.
        /// </summary>
        /// <param name="name">The name of the debug value.</param>
        public DebugValue(string name)
        {
            Name = name;
        }

        // Simplifies deserialization
        private DebugValue()
        { }

        /// <summary>
        /// Gets the name of the debug value.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is a simple debug value.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is a simple debug value; otherwise, <c>false</c>.
        /// </value>
        public bool IsSimpleValue => this.GetType() == typeof(SimpleDebugValue);
        /// <summary>
        /// Gets a value indicating whether this instance is a complex debug value.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is a complex debug value; otherwise, <c>false</c>.
        /// </value>
        public bool IsComplexValue => this.GetType() == typeof(ComplexDebugValue);

        /// <summary>
        /// Casts this instance to a SimpleDebugValue.
        /// </summary>
        /// <returns></returns>
        public SimpleDebugValue ToSimpleDebugValue() => (SimpleDebugValue)this;
        /// <summary>
        /// Casts this instance to a ComplexDebugValue.
        /// </summary>
        /// <returns></returns>
        public ComplexDebugValue ToComplexDebugValue() => (ComplexDebugValue)this;

        /// <summary>
        /// Creates a DebugValue instance, which can be a SimpleDebugValue or ComplexDebugValue.
        /// </summary>
        /// <param name="name">The name of the debug value.</param>
        /// <param name="value">The value at the specified location.</param>
        /// <param name="largeStringDebugValuesToAddTo">
        /// The collection that any large debug values should be added to (largeStringDebugValuesToAddTo)
        /// for use with copying large values to the clipboard.
        /// </param>
        /// <param name="isDummy">Indicates that the first creation of this object is a dummy creation
        /// intended to prevent call recursion during identification of all debug items for copying to
        /// the clipboard.</param>
        /// <param name="uniqueChildItemId">Allows customising of the large string clipboard entry identifier.</param>
        /// <returns>An instance of a DebugValue inheritor.</returns>
        public static DebugValue Create(string name, object value, Dictionary<string, string> largeStringDebugValuesToAddTo,
            bool isDummy = false, string uniqueChildItemId = null)
        {
            // A null value has no type and so becomes a simple value holding null rather than a
            // complex one.
            if (IsSimpleDebugType(value?.GetType()))
                return new SimpleDebugValue(name, value, largeStringDebugValuesToAddTo, uniqueChildItemId);
            else
                return new ComplexDebugValue(name, value, largeStringDebugValuesToAddTo, isDummy);
        }

        private static bool IsSimpleDebugType(Type type)
        {
            // KeyValuePair is a value type but has Key and Value properties worth expanding, so it
            // is treated as complex.
            bool isKeyValuePair() => (type?.IsGenericType ?? false) && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);

            // Simple types are value types other than KeyValuePair, plus string; everything else
            // is expanded by reflection.
            if (type == null)
                return true;    // Type cannot be determined (e.g. for a null value)
            else
                return (type.IsValueType && !isKeyValuePair()) || type.Equals(typeof(string));
        }
    }
}
