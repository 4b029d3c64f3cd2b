/*
 * Value converter that negates a boolean and passes it to the framework's
 * BooleanToVisibilityConverter, so true maps to Collapsed and false to Visible.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanmeno.IxnoTo.Api.Converters;

/// <summary>
/// Converts a boolean value to the inverse <see cref="Visibility"/> value.
/// </summary>
[ValueConversion(typeof(bool), typeof(Visibility))]
public class InverseBooleanToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// A single shared inner converter serves every instance of this type and is created once in
    /// the static constructor.
    /// </summary>
    private static readonly BooleanToVisibilityConverter instance;

    static InverseBooleanToVisibilityConverter()
    {
        instance = new BooleanToVisibilityConverter();
    }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => instance.Convert(!(bool)value, targetType, parameter, culture);

    /// <summary>
    /// Converting back always throws, so bindings that use this converter must not push values back
    /// to the source.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

    #endregion
}
