/*
 * Bridges a designer property and its cached text for a WPF multi-binding. Convert shows a
 * DateTime value in the user's culture, and ConvertBack parses edited text back, returning the
 * property last seen by Convert.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Desinger.API.Converters
{
    public class DateTimeUserCultureConverter : IMultiValueConverter
    {
        private static readonly CultureInfo userCulture = UserCultureHelpers.UserCulture;
        private IDesignerProperty property;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            property = (IDesignerProperty)values[0];

            string cachedValue = (string)values[1];

            // Values that are not DateTime, including null, fall back to the cached text.
            if (!(property.Value is DateTime))
            {
                return cachedValue;
            }

            var dateTime = (DateTime)property.Value;

            return dateTime.ToString(userCulture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            string cachedValue = value as string;

            // Text that fails to parse, or null, is returned unchanged; parsed text is reformatted
            // with the thread's current culture.
            try
            {
                var dateTime = DateTime.Parse(cachedValue, userCulture);
                cachedValue = dateTime.ToString();
            }
            catch
            {
            }

            return new object[] { property, cachedValue };
        }
    }
}
