using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.IxnoTo.Api.Extensions
{
    internal static class PropertyExtensions
    {
        /// <summary>
        /// Gets the preferred editor type of this property.
        /// </summary>
        /// <returns>The preferred editor type of this property.</returns>
        public static LaunchEditorType GetPreferredEditorType(this IDesignerProperty editedProperty)
        {
            return LaunchEditorHelpers.GetPreferredEditorType(editedProperty);
        }

        internal static string GetDisplayName(this IDesignerProperty property)
        {
            // Trailing zero-width spaces and spaces are trimmed; the Id is used when there is no
            // display name.
            return property.DisplayName?.TrimEnd('\u200B', ' ') ?? property.Id;
        }
    }
}
