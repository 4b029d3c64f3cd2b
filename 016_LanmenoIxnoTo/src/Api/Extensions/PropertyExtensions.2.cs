/*
 * Exposes the preferred launch editor of a property as an extension method that delegates to
 * LaunchEditorHelpers.
 */
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Extensions
{
    static class PropertyExtensions
    {
        public static LaunchEditorType GetPreferredEditorType(this Property editedProperty)
        {
            return LaunchEditorHelpers.GetPreferredEditorType(editedProperty);
        }
    }
}
