using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lanmeno.Beltaro.Common.UI.Converters
{
    /// <summary>
    /// Converter to return a double value for the width.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(GridLength))]
    public class WidthChangeConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a double value to a different double value.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="targetType">N/A.</param>
        /// <param name="parameter">Value to change by.</param>
        /// <param name="culture">Culture of language.</param>
        /// <returns>The new double value.</returns>
        public object Convert(
            Object value, 
            Type targetType, 
            Object parameter, 
            CultureInfo culture) 
        {
            // The parameter is required and parsed with the current culture on each call. For
            // example, 200 with parameter "-20" gives 180. The result is a double.
            return ((double)value + double.Parse(parameter.ToString()));
        }

        /// <summary>
        /// Reverse conversion is not possible for this class.
        /// </summary>
        /// <param name="value">N/A.</param>
        /// <param name="targetType">N/A.</param>
        /// <param name="parameter">N/A.</param>        
        /// <param name="culture">N/A.</param>
        /// <returns>N/A.</returns>
        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Usable only in one-way bindings.
            throw new NotImplementedException();
        }
        #endregion
    }
}
