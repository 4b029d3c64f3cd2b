using Lanmeno.IxnoTo.API.Extensions;
using System;
using System.Collections.Generic;

namespace Lanmeno.IxnoTo.API.Debug
{
    /// <summary>
    /// Represents a simple debug value.
    /// </summary>
    [Serializable]
    public class SimpleDebugValue : DebugValue
    {
        public const int DisplayMaxLength = 1000;

        /// <summary>
        /// Initializes a new instance of the SimpleDebugValue class.
        /// </summary>
        /// <param name="name">The name of the debug value.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="largeStringDebugValuesToAddTo">
        /// The collection that any large debug values should be added to (largeStringDebugValuesToAddTo)
        /// for use with copying large values to the clipboard.
        /// </param>
        /// <param name="uniqueChildItemId">Allows customising of the large string clipboard entry identifier.</param>
        public SimpleDebugValue(string name, object value, Dictionary<string, string> largeStringDebugValuesToAddTo,
            string uniqueChildItemId = null) : base(name)
        {
            // DateTime is turned into a user-culture string here, so Value holds a string rather
            // than the DateTime for these.
            if (value is DateTime)
            {
                DateTime dtItem = (DateTime)value;
                Value = dtItem.ToStringInUserCulture();
            }
            else
            if (value is String && value.ToString().Length > DisplayMaxLength)
            {
                // Strings over 1000 characters keep only the first 1000 plus "...", so the display
                // value is 1003 characters long.
                Value = value.ToString().Substring(0, DisplayMaxLength) + "...";   // Clip value for display

                // The key defaults to the value's own name; nested items pass a composite id so
                // siblings under different parents do not collide.
                UniqueCopyIdForLargeStringValue = uniqueChildItemId ?? name;
                // Indexer assignment, so a repeated key overwrites the earlier full value instead
                // of throwing. The dictionary must not be null when a long string arrives.
                largeStringDebugValuesToAddTo[UniqueCopyIdForLargeStringValue] = value.ToString(); // Store full value for subsequent copying to clipboard
            }
            else
                Value = value;
        }

        /// <summary>
        /// Gets the value of the debug item.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Gets the identifier of the debug item whose value has been stored (with the full value rather than truncated version)
        /// in the LargeStringDebugValuesToAddTo of this debug object.
        /// </summary>
        public string UniqueCopyIdForLargeStringValue { get; private set; }
    }
}
