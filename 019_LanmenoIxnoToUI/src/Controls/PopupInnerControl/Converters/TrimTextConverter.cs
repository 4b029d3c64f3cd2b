/*
 * Shortens a bound string for display: null becomes an empty string, text no longer than the
 * integer parameter passes unchanged, and longer text is cut, trimmed and given an ellipsis.
 */
using System;
using System.Windows.Data;

namespace Lanmeno.IxnoTo.UI.Controls.PopupInnerControl.Converters
{
    public class TrimTextConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "";
            
            var s = (string)value;
            var maxLength = (int)parameter;
            
            if (s.Length <= maxLength)
                return s;
            
            // For example, "hello world" with 6 keeps "hello " and returns "hello...".
            return s.Substring(0, maxLength).Trim() + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
