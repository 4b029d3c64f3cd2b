using System.Collections.ObjectModel;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// A keyed collection of code items.
    /// </summary>
    internal class CodeItemCollection<CI> : KeyedCollection<string, CI> where CI : CodeItem
    {
        /// <summary>
        /// Gets the key for an item.
        /// </summary>
        /// <param name="item">The item for which to get the key.</param>
        /// <returns>The item's key.</returns>
        protected override string GetKeyForItem(CI item)
        {
            // Items are keyed by Id, so adding two items with the same Id throws, and lookups by
            // Id use this key.
            return item.Id;
        }
    }
}
