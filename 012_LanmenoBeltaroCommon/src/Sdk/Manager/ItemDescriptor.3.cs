using System;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Components;
using Lanmeno.Beltaro.Plugin.Common;
using WebResources = Lanmeno.Beltaro.Common.Sdk.WebResources;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    /// <summary>
    /// Holds the display data of one provider and links it to the plugin that supplies it.
    /// </summary>
    public abstract class ItemDescriptor
    {
        internal ItemDescriptor(BaseProvider provider, PluginDescriptor plugin)
        {
            Name = provider.Name;
            Category = provider.Category;
            SearchKeywords = provider.SearchKeywords;
            HelpUrl = GetReferenceHelpPath(plugin, provider);
            Type = provider.GetType();
            var systemProvider = provider as ISystemComponentProvider;
            // An item is hidden when a system provider marks itself invisible or the provider is
            // obsolete.
            IsVisible = (systemProvider == null || systemProvider.IsVisible) && !provider.IsObsolete();
            CustomIconResourcePath = systemProvider?.IconResourcePath;
            Plugin = plugin;
        }

        public string Name { get; }
        public string FullTypeName => Type.FullName;
        public string Category { get; }
        public string SearchKeywords { get; }
        public string HelpUrl { get; }
        public Type Type { get; }
        public bool IsVisible { get; }
        public string CustomIconResourcePath { get; }
        public PluginDescriptor Plugin { get; }

        /// <summary>
        /// Returns the display name for this ItemDescriptor. It has the form "Plugin title.Category.ItemName".
        /// Each backslash-separated part of the Category string becomes a separate part of the name.
        /// </summary>
        /// <param name="includeBuiltInPluginTitle">Whether to include the plugin title if the ItemDescriptor belongs to a built-in component (optional, default is <c>false</c>).</param>
        /// <returns>The display name for this ItemDescriptor.</returns>
        public string GetDisplayName(bool includeBuiltInPluginTitle = false)
        {
            // Built-in items normally show only the bare name. Other items are qualified, for
            // example title "My Plugin", category "A\B" and name "Do" give "My Plugin.A.B.Do".
            if (Plugin.IsBuiltIn && !includeBuiltInPluginTitle)
                return Name;

            var parts = Enumerable.Repeat(Plugin.Title, 1);
            if (!string.IsNullOrEmpty(Category))
                parts = parts.Concat(Category.Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries));
            parts = parts.Concat(Enumerable.Repeat(Name, 1));
            return string.Join(".", parts);
        }

        /// <summary>
        /// Backslashes in the category become URL path separators and spaces are removed. Title "My
        /// Plugin", category "A B\C" and name "Do It" fill the format with "MyPlugin", "AB/C/" and
        /// "DoIt".
        /// </summary>
        private static string GetReferenceHelpPath(PluginDescriptor plugin, BaseProvider provider)
        {
            var category = provider.Category ?? string.Empty;
            if (!string.IsNullOrEmpty(category))
                category = category.Replace("\\", "/") + "/";
            return string.Format(WebResources.PluginTypeOrFunctionReferenceHelpUrlFormat,
                plugin.Title.Replace(" ", string.Empty), category.Replace(" ", string.Empty),
                provider.Name.Replace(" ", string.Empty));
        }
    }
}
