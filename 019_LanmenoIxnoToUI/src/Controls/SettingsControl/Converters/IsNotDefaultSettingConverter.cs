/*
 * Turns a settings-list item into a flag that is true for every item except the placeholder
 * DefaultSettingModel row, so a null value also yields true; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Lanmeno.IxnoTo.UI.Controls.SettingsControl.Models;

namespace Lanmeno.IxnoTo.UI.Controls.SettingsControl.Converters
{
    public class IsNotDefaultSettingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is DefaultSettingModel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
