/*
 * Formats the DateTimeOffset held by a bound Property for display in the Windows user default
 * locale, and parses edited text back with that locale. Convert stores the Property in an instance
 * field, and ConvertBack returns it beside the text, so Convert must run first on the same
 * instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Data;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Converters
{
    public class DateTimeOffsetUserCultureConverter : IMultiValueConverter
    {
        private static readonly CultureInfo userCulture;
        private Property property;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern uint GetUserDefaultLCID();

        static DateTimeOffsetUserCultureConverter()
        {
            // The locale is read once per process from the user default LCID, and the culture
            // argument WPF passes to Convert and ConvertBack is ignored.
            userCulture = new CultureInfo((int)GetUserDefaultLCID());
        }
        
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            property = (Property)values[0];
            string stringTextValue = (string)values[1];

            DateTimeOffset valueDateTimeOffset;

            // Handle the value changed from the designer (could be DateTimeOffset or Expression)
            if (property.Value is DateTimeOffset)
            {
                valueDateTimeOffset = (DateTimeOffset)property.Value;
            }
            else
            {
                return stringTextValue; // It could be an expression which will always be string type
            }

            return valueDateTimeOffset.ToString(userCulture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            string stringTextValue = value as string;

            try
            {
                // Text that parses is rewritten by ToString() under the current thread culture,
                // not userCulture; null or unparsable text throws and is returned unchanged.
                string computedStringValue = DateTimeOffset.Parse(stringTextValue, userCulture).ToString();
                stringTextValue = computedStringValue;
            }
            catch
            {
                // parse error, just show raw text
            }

            return new object[] { property, stringTextValue };
        }
    }
}
