/*
 * Turns an integer tree depth into a left margin of 19 units per level; for example, level 2 gives
 * Thickness(38, 0, 0, 0). ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lanmeno.IxnoTo.Api.Controls.TreeListView
{
	public class LevelToIndentConverter : IValueConverter
	{
		public object Convert(object o, Type type, object parameter,
			CultureInfo culture)
		{
			// The unboxing cast requires an int value; any other type throws InvalidCastException.
			return new Thickness((int)o * c_IndentSize, 0, 0, 0);
		}

		public object ConvertBack(object o, Type type, object parameter,
			CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private const double c_IndentSize = 19.0;
	}
}
