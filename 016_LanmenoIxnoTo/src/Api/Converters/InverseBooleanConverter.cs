/*
 * Value converter that negates a boolean in both binding directions, so it can serve two-way
 * bindings.
 */
using System.Globalization;
using System.Windows.Data;

namespace Lanmeno.IxnoTo.Api.Converters;

[ValueConversion(typeof(bool), typeof(bool))]
public class InverseBooleanConverter : IValueConverter
{
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => DoConversion(value, targetType);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => DoConversion(value, targetType);

    private static bool DoConversion(object value, Type targetType)
    {
        // A target type of object is also accepted; any other target throws, and a non-bool or
        // null value makes the cast throw.
        if (targetType != typeof(bool) && targetType != typeof(object))
            throw new InvalidOperationException("The target must be of type boolean.");

        return !(bool)value;
    }

    #endregion
}
