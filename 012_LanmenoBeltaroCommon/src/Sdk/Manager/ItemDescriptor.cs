using System;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;

namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    /// <summary>
    /// Descriptor for a function, service or type.
    /// </summary>
    public abstract class ItemDescriptor
    {
        /// <summary>
        /// Values are copied from the provider once, so later changes to the provider are not
        /// reflected.
        /// </summary>
        internal ItemDescriptor(ProviderDetails provider, PluginDescriptor plugin)
        {
            Name = provider.Name;
            Category = provider.Category;
            SearchKeywords = provider.SearchKeywords;
            Type = provider.ProviderType;
            IsVisible = provider.IsVisible;
            IconResourcePath = provider.IconResourcePath;
            Plugin = plugin;
        }

        /// <summary>
        /// Name of the function, service or type.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Full type name of the function, service or type.
        /// </summary>
        public string FullTypeName => Type.FullName;

        /// <summary>
        /// Category of the function, service or type.
        /// </summary>
        public string Category { get; }

        /// <summary>
        /// Search keywords of the function, service or type.
        /// </summary>
        public string SearchKeywords { get; }

        /// <summary>
        /// The type of the function, service or type.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Determines if the function, service or type is visible.
        /// </summary>
        public bool IsVisible { get; }

        /// <summary>
        /// If there is an icon for the function, service or type, this contains the path to it.
        /// </summary>
        public string IconResourcePath { get; }

        /// <summary>
        /// The plugin containing the function, service or type.
        /// </summary>
        public PluginDescriptor Plugin { get; }

        /// <summary>
        /// Determines if this is a generic function, service or type.
        /// </summary>
        public virtual bool IsGeneric => false;

        /// <summary>
        /// Help URL for this item.
        /// </summary>
        public virtual string HelpUrl => ItemHelpUrl.Create(Plugin.Title, Category, Name, false);
    }
}
