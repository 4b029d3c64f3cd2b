/*
 * Shows a bound Property's DateTime in the Windows user default locale and reparses edited text
 * with that locale. Values that are not DateTime, such as expressions, pass through as their text.
 * ConvertBack hands back the Property cached by the last Convert call.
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
    public class DateTimeUserCultureConverter : IMultiValueConverter
    {
        private static readonly CultureInfo userCulture;
        /// <summary>
        /// This field is overwritten on every Convert call, so it holds whichever Property was
        /// bound last, and it is null if ConvertBack runs first.
        /// </summary>
        private Property property;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        private static extern uint GetUserDefaultLCID();

        static DateTimeUserCultureConverter()
        {
            userCulture = new CultureInfo((int)GetUserDefaultLCID());
        }
        
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            property = (Property)values[0];
            string stringTextValue = (string)values[1];

            DateTime valueDateTime;

            // Handle the value changed from the designer (could be DateTime or Expression)
            if (property.Value is DateTime)
            {
                valueDateTime = (DateTime)property.Value;
            }
            else
            {
                return stringTextValue; // It could be an expression which will always be string type
            }

            return valueDateTime.ToString(userCulture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            string stringTextValue = value as string;

            try
            {
                // If the text fails to parse or is null, the exception is swallowed and the raw
                // text is returned. A successful parse is reformatted with the thread culture, not
                // userCulture.
                string computedStringValue = DateTime.Parse(stringTextValue, userCulture).ToString();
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
