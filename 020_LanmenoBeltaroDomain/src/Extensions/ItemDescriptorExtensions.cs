using System;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    /// <summary>
    /// Provides a set of <see langword="static"/> methods for operating on
    /// <see cref="ItemDescriptor"/> objects.
    /// </summary>
    public static class ItemDescriptorExtensions
    {
        /// <summary>
        /// Indicates when the plugin title should be included in a display
        /// name.
        /// </summary>
        public enum IncludePluginTitleOption
        {
            /// <summary>
            /// The plugin title should never be included in a display name.
            /// </summary>
            Never,

            /// <summary>
            /// The plugin title should be included in a display name when the
            /// plugin is non-standard.
            /// </summary>
            NonStandardOnly,

            /// <summary>
            /// The plugin title should always be included in a display
            /// name.
            /// </summary>
            Always
        }

        /// <summary>
        /// Provides a set of options to be used when inferring a display name.
        /// </summary>
        /// <param name="IncludePluginTitle">
        /// Indicates when the plugin title should be included in the display
        /// name.
        /// </param>
        /// <param name="IncludeGenericTypePlaceholder">
        /// Indicates whether the generic type placeholder should be included
        /// in the display name for a generic item.
        /// </param>
        public record DisplayNameOptions(
            IncludePluginTitleOption IncludePluginTitle = IncludePluginTitleOption.NonStandardOnly,
            bool IncludeGenericTypePlaceholder = false);

        /// <summary>
        /// Builds up the display name for an <see cref="ItemDescriptor"/>.
        /// </summary>
        /// <param name="itemDescriptor">
        /// The <see cref="ItemDescriptor"/> to get the display name for.
        /// </param>
        /// <param name="options">
        /// An optional set of options to customise how the display name should
        /// be built.
        /// </param>
        /// <returns>
        /// A string containing the display name for <paramref name="itemDescriptor"/>.
        /// </returns>
        public static string GetDisplayName(this ItemDescriptor itemDescriptor, DisplayNameOptions options = null)
        {
            // Fills in defaults when the caller passes no options.
            options ??= new(IncludePluginTitleOption.NonStandardOnly);

            // For example, "Map" on a generic item becomes "Map<Type>".
            var itemDescriptorName = itemDescriptor.Name + ((options.IncludeGenericTypePlaceholder && itemDescriptor.IsGeneric) ? "<Type>" : string.Empty);

            if (options.IncludePluginTitle == IncludePluginTitleOption.Always ||
                (options.IncludePluginTitle == IncludePluginTitleOption.NonStandardOnly && !itemDescriptor.Plugin.IsStandardPlugin()))
            {

                // The title comes first, then each backslash-separated category level, then the
                // name. For example, title "Web" with category "Http\\Client" gives
                // "Web.Http.Client.Call".
                var displayNameParts = Enumerable.Repeat(itemDescriptor.Plugin.Title, 1);
                if (!string.IsNullOrEmpty(itemDescriptor.Category))
                {
                    // RemoveEmptyEntries drops empty levels from leading, trailing or doubled
                    // backslashes.
                    displayNameParts = displayNameParts.Concat(itemDescriptor.Category.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
                }

                displayNameParts = displayNameParts.Append(itemDescriptorName);

                return string.Join('.', displayNameParts);
            }
            else
            {
                return itemDescriptorName;
            }
        }
    }
}
