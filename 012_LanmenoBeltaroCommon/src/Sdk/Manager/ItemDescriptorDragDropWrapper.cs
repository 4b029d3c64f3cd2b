using System;
using System.IO;

using Lanmeno.Beltaro.Common.SDK.Serialization;
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    /// <summary>
    /// A wrapper class around ItemDescriptor for dragging and dropping with.
    /// </summary>
    public class ItemDescriptorDragDropWrapper
    {
        private const string nameKey = "Name";
        private const string nameSpace = "Lanmeno.com/beltaro/ItemDescriptorDragDropWrapper";

        /// <summary>
        /// Gets the name of the function within the wrapper.
        /// </summary>
        public string ItemName { get; private set; }

        /// <summary>
        /// Check if a string contains an item descriptor drag drop wrapper.
        /// </summary>
        /// <param name="value">An xml string to be checked.</param>
        /// <returns>True if this is a drag drop wrapper else false.</returns>
        public static bool IsItemDescriptorDragDropWrapper(string value)
        {
            // The namespace text doubles as a marker prefix, so any string starting with it is
            // treated as a wrapper even if the rest is not valid Base64.
            return value != null && value.StartsWith(nameSpace);
        }

        /// <summary>
        /// Load an item descriptor drag drop wrapper from a string.
        /// </summary>
        /// <param name="value">The xml string to load the item descriptor wrapper from.</param>
        /// <returns>An item descriptor wrapper.</returns>
        public static ItemDescriptorDragDropWrapper LoadFromString(string value)
        {
            if (!IsItemDescriptorDragDropWrapper(value)) return null;

            // Everything after the prefix is Base64 text holding the XML written by SaveToString;
            // invalid Base64 throws a FormatException rather than returning null.
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(value.Substring(nameSpace.Length, value.Length - nameSpace.Length))))
            {
                stream.Position = 0;
                XmlInfoReader reader = new XmlInfoReader(new StreamReader(stream).ReadToEnd());
                // Only the item's full type name travels in the payload; the receiver has to look
                // the item up again by that name.
                return new ItemDescriptorDragDropWrapper() { ItemName = Convert.ToString(reader.Load(nameKey, nameSpace)) };
            }
        }

        /// <summary>
        /// Save a function descriptor drag drop wrapper to a string.
        /// </summary>
        /// <param name="function">The function descriptor to be turned into a drag drop wrapper.</param>
        /// <returns>An xml string of the drag drop wrapper.</returns>
        public static string SaveToString(ItemDescriptor function)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlInfoWriter writer = new XmlInfoWriter("dragdrop");
                writer.Save(nameKey, function.FullTypeName, nameSpace);
                writer.Write(stream);
                // The payload is the prefix followed by the Base64 of the XML bytes, which is the
                // layout LoadFromString expects.
                return nameSpace + Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
