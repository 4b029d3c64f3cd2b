/*
 * Turns an item descriptor into a path of name parts: the plugin title if requested, then the
 * backslash-separated category segments. The extension methods walk that path one level at a time.
 * GetUniqueNames lists the distinct first parts, GetByName descends into one of them, and GetEmpty
 * returns the items with no parts left at the current level.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    public class ItemDescriptorInfo
    {
        public ItemDescriptorInfo(ItemDescriptor descriptor, bool includePluginTitle)
        {
            Descriptor = descriptor;
            var nameParts = Enumerable.Empty<string>();
            if (includePluginTitle)
                nameParts = nameParts.Concat(new[] {descriptor.Plugin.Title});
            if (!string.IsNullOrEmpty(descriptor.Category))
                nameParts = nameParts.Concat(
                    descriptor.Category.Split(new[] {'\\'}, global::System.StringSplitOptions.RemoveEmptyEntries));
            // Example: title "Tools" and category "Text\\Format" give ["Tools", "Text", "Format"];
            // empty segments from doubled backslashes are dropped, and the item name itself is
            // never added.
            NameParts = new List<string>(nameParts);
        }

        internal ItemDescriptorInfo(ItemDescriptorInfo descriptorInfo)
        {
            Descriptor = descriptorInfo.Descriptor;
            // Copies the parts without the first one, moving the item one level down the path.
            NameParts = new List<string>(descriptorInfo.NameParts.Skip(1).TakeWhile(s => true));
        }

        public ItemDescriptor Descriptor { get; }
        public IReadOnlyCollection<string> NameParts { get; }
    }

    public static class ItemDescriptorInfoExtensions
    {
        public static IEnumerable<string> GetUniqueNames(this IEnumerable<ItemDescriptorInfo> descriptors)
        {
            return descriptors.Where(i => i.NameParts.Any()).Select(i => i.NameParts.First()).Distinct();
        }

        public static IEnumerable<ItemDescriptorInfo> GetByName(this IEnumerable<ItemDescriptorInfo> descriptors,
            string name)
        {
            return descriptors.Where(i => i.NameParts.Any() && i.NameParts.First() == name).Select(d => new ItemDescriptorInfo(d));
        }

        public static IEnumerable<ItemDescriptorInfo> GetEmpty(this IEnumerable<ItemDescriptorInfo> descriptors)
        {
            return descriptors.Where(i => !i.NameParts.Any());
        }
    }
}
