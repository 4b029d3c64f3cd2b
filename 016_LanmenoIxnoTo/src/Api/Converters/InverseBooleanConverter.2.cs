/*
 * Negates a boolean in both binding directions, so Convert and ConvertBack share one routine.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanmeno.IxnoTo.API.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoConversion(value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoConversion(value, targetType);
        }

        private static bool DoConversion(object value, Type targetType)
        {
            // Object is also accepted as a target type. A non-bool value makes the unboxing cast
            // throw InvalidCastException, and null throws NullReferenceException.
            if (targetType != typeof(bool) && targetType != typeof(object))
            {
                throw new InvalidOperationException("The target must be of type boolean.");
            }

            return !(bool)value;
        }
    }
}
