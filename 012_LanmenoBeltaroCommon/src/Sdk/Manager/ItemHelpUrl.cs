/*
 * Builds a reference help link for a plugin item by stripping spaces from each part and filling
 * WebResources.PluginTypeOrFunctionReferenceHelpUrlFormat.
 */
namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    internal class ItemHelpUrl
    {
        public static string Create(string pluginTitle, string category, string providerName, bool isGenericType)
        {
            var plugin = GetPluginTitle(pluginTitle);
            var slugifiedCategory = GetCategory(category);
            var providerNameWithGeneric = GetProviderName(providerName, isGenericType);

            return string.Format(WebResources.PluginTypeOrFunctionReferenceHelpUrlFormat, plugin, slugifiedCategory, providerNameWithGeneric);
        }

        private static string GetPluginTitle(string pluginTitle)
        {
            return pluginTitle.Replace(" ", string.Empty);
        }

        private static string GetCategory(string category)
        {
            // A null or empty category yields an empty segment; otherwise backslashes become
            // slashes and a trailing slash is added, so "Data\Text Tools" becomes
            // "Data/TextTools/" and joins the name directly.
            category = category ?? string.Empty;
            if (!string.IsNullOrEmpty(category))
            {
                category = category.Replace("\\", "/") + "/";
            }

            return category.Replace(" ", string.Empty);
        }

        private static string GetProviderName(string providerName, bool isGenericType)
        {
            var slugifiedProviderName = providerName.Replace(" ", string.Empty);

            // Generic types get a "generic" prefix, so "Read File" becomes "genericReadFile".
            return isGenericType
                ? $"generic{slugifiedProviderName}"
                : slugifiedProviderName;
        }
    }
}
