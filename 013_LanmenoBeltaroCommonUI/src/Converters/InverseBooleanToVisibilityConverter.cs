using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanmeno.Beltaro.Common.UI.Converters
{
	/// <summary>
	/// Converter that will return a visibility property from a boolean value.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
	public class InverseBooleanToVisibilityConverter : IValueConverter
	{
        /// <summary>
        /// One BooleanToVisibilityConverter is shared by all instances of this converter.
        /// </summary>
        private static readonly BooleanToVisibilityConverter instance;

	    static InverseBooleanToVisibilityConverter()
	    {
	        instance = new BooleanToVisibilityConverter();
	    }

		#region IValueConverter Members

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns <c>null</c>, the valid null value is used.</returns>
		public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
            // The value is negated before delegating, so true gives Collapsed and false gives
            // Visible. A null or non-bool value fails the cast.
            return instance.Convert(!(bool)value, targetType, parameter, culture);
		}

		/// <summary>
		/// Reverse conversion is not supported by this class.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>N/A.</returns>
		public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// Usable only in one-way bindings.
			throw new NotImplementedException();
		}
		#endregion
	}
}
