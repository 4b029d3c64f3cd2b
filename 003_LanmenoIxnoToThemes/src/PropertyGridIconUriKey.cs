using System.Windows;

namespace Lanmeno.IxnoTo.Themes
{
    /// <summary>
    /// Icon ResourceKey that the custom PropertyGrid component will pick up and possibly replace when rendering
    /// the icons for UI element property editors.
    /// </summary>
    public static class PropertyGridIconUriKey
    {
        /// <summary>
        /// The key for the error icon.
        /// </summary>
        public static readonly ComponentResourceKey ErrorIconUri = new(typeof(PropertyGridIconUriKey), "ErrorIconUri");

        /// <summary>
        /// The key for the warning icon.
        /// </summary>
        public static readonly ComponentResourceKey WarningIconUri = new(typeof(PropertyGridIconUriKey), "WarningIconUri");

        /// <summary>
        /// The key for the info icon.
        /// </summary>
        public static readonly ComponentResourceKey InfoIconUri = new(typeof(PropertyGridIconUriKey), "InfoIconUri");
    }
}
