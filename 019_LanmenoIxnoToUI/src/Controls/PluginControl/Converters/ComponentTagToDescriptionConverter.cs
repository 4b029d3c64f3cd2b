/*
 * Maps an item descriptor to the category heading shown for it in the plugin tree, and converts in
 * one direction only.
 */
using System.Globalization;
using System.Windows.Data;
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl.Converters
{
    class ComponentTagToDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // These are type tests, so a subclass of a descriptor type gets that type's heading,
            // and the first matching test wins.
            if (value is TypeItemDescriptor)
            {
                return "Types";
            }

            if (value is FunctionItemDescriptor)
            {
                return "Functions";
            }

            if (value is ServiceItemDescriptor)
            {
                return "Services";
            }

            // Null or any other object yields an empty string, never null.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
