using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    /// <summary>
    /// Container class for an item descriptor with additional information.
    /// </summary>
    /// <remarks>The additional information is the item name parts for traversing the function/service palette.</remarks>
    public class ItemDescriptorInfo
    {
        /// <param name="descriptor">The item descriptor.</param>
        /// <param name="includePluginTitle">Determines whether the plugin title should be included in the item name parts.</param>
        public ItemDescriptorInfo(ItemDescriptor descriptor, bool includePluginTitle)
        {
            // Name parts are built in palette order: optional plugin title first, then each
            // category level.
            Descriptor = descriptor;
            var nameParts = Enumerable.Empty<string>();
            if (includePluginTitle)
            {
                nameParts = nameParts.Concat(new[] { descriptor.Plugin.Title });
            }
            if (!string.IsNullOrEmpty(descriptor.Category))
            {
                // Categories use backslashes as level separators; empty segments are dropped, so
                // "A\\\\B\\" yields A and B.
                nameParts = nameParts.Concat(descriptor.Category.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
            NameParts = new List<string>(nameParts);
        }

        /// <summary>
        /// Copy used while descending the palette: the same descriptor with its first name part
        /// removed.
        /// </summary>
        internal ItemDescriptorInfo(ItemDescriptorInfo descriptorInfo)
        {
            Descriptor = descriptorInfo.Descriptor;
            // Skip(1) on an empty list gives an empty list, so an item already at the top level
            // stays there.
            NameParts = new List<string>(descriptorInfo.NameParts.Skip(1).TakeWhile(s => true));
        }

        /// <summary>
        /// The item descriptor.
        /// </summary>
        public ItemDescriptor Descriptor { get; }

        /// <summary>
        /// The name parts for the item, for the purposes of splitting into categories on the function/service palette.
        /// </summary>
        public IReadOnlyCollection<string> NameParts { get; }
    }

    /// <summary>
    /// Extension methods for collections with <see cref="ItemDescriptorInfo"/>.
    /// </summary>
    public static class ItemDescriptorInfoExtensions
    {
        /// <summary>
        /// Given a collection of <see cref="ItemDescriptorInfo"/>, returns names of distinct categories that can be displayed in the palette.
        /// </summary>
        public static IEnumerable<string> GetUniqueNames(this IEnumerable<ItemDescriptorInfo> descriptors)
        {
            // Items with no name parts are skipped here; GetEmpty returns them for display at the
            // current level.
            return descriptors
                .Where(i => i.NameParts.Any())
                .Select(i => i.NameParts.First())
                .Distinct();
        }

        /// <summary>
        /// Given a collection of <see cref="ItemDescriptorInfo"/>, returns those beginning with a given name (ignoring any further name parts).
        /// Removes the first name part from the name parts of those returned.
        /// </summary>
        public static IEnumerable<ItemDescriptorInfo> GetByName(this IEnumerable<ItemDescriptorInfo> descriptors, string name)
        {
            // Returns copies with the first part removed, so calling it again walks one level
            // deeper.
            return descriptors
                .Where(i => i.NameParts.Any() && i.NameParts.First() == name)
                .Select(d => new ItemDescriptorInfo(d));
        }

        /// <summary>
        /// Given a collection of <see cref="ItemDescriptorInfo"/>, returns those (if any) with no name parts.
        /// These should be shown directly in the palette rather than in any of the categories.
        /// </summary>
        public static IEnumerable<ItemDescriptorInfo> GetEmpty(this IEnumerable<ItemDescriptorInfo> descriptors)
        {
            return descriptors.Where(i => !i.NameParts.Any());
        }
    }
}
