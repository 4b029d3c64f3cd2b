/*
 * Returns true for a bound string that is null, empty or only whitespace, for use as a binding
 * flag.
 */
using System.Globalization;
using System.Windows.Data;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl.Converters
{
    [ValueConversion(typeof(string), typeof(Boolean))]
    public class EmptyStringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts without error and gives true, while a non-string value throws
            // InvalidCastException.
            return string.IsNullOrWhiteSpace((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
