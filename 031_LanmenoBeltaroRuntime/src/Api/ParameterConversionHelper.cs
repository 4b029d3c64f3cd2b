using System;
using System.Globalization;

namespace Lanmeno.Beltaro.Runtime.API
{
    public class ParameterConversionHelper
    {
        public const string dateFormat = "yyyy/MM/dd HH:mm:ss.fff";

        public static DateTime ConvertToDateTime(string value, string format, string parameterName)
        {
            string originalFormat = format;
            // Drops one trailing format character per attempt, so "yyyy/MM/dd HH:mm:ss.fff" also
            // accepts "2020/01/02 10:11", with the loop passing through shorter forms until one
            // parses.
            while (format.Length > 0)
            {
                DateTime outDate;
                // The invariant culture keeps the slash and other separators in the format literal.
                if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out outDate))
                    return outDate;

                format = format.Substring(0, format.Length - 1);
            }
            throw new Exception(string.Format("Cannot convert [{0}] value [{1}] to a datetime using format [{2}]", parameterName, value, originalFormat));
        }

        public static object ConvertToType(string value, string parameterName, string parameterTypeName)
        {
            // Throws if the type name cannot be resolved; that error is not wrapped by the catch
            // below.
            var type = Type.GetType(parameterTypeName, true);
            try
            {
                // The invariant culture reads the value the same on every machine, as the dates
                // above are read.
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch
            {
                throw new Exception(string.Format("Cannot convert [{0}] value [{1}] to type [{2}].", parameterName, value, type.Name));
            }
        }
    }
}
