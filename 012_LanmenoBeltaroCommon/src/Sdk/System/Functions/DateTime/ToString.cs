/*
 * Defines the DateTime formatting entry, which turns a DateTime base into a string. It supplies a
 * snippet pre-filled with a full-precision format and a long help table of .NET custom format
 * specifiers.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.DateTime
{
    public class ToString : FunctionBase
    {
        public override Type ValidType { get { return typeof(global::System.DateTime); } }
        /// <summary>
        /// The default argument zero-pads each field. HH gives 00 to 23, and fffffff gives seven
        /// fractional-second digits, so 1:06:08 PM plus 6157436 ten-millionths has its time part
        /// rendered as "13:06:08.6157436".
        /// </summary>
        public override string Value { get { return "." + Method + "(\"yyyy-MM-dd HH:mm:ss.fffffff\")"; } }
        public override TypeInfo OutputType { get { return TypeInfo.StringType; } }
        /// <summary>
        /// In .NET custom formats, ':' and '/' are replaced by the current culture's time and date
        /// separators, while '-' and spaces are copied literally. A single specifier such as "d"
        /// used alone is read as a standard format instead, so the examples combine several
        /// specifiers.
        /// </summary>
        public override string Description
        {
            get
            {
                // Each group in the table is a header line, then a line of specifiers, then a line
                // of sample outputs in the same order. When editing, keep the three lines aligned
                // so each sample stays under its specifier.
                return
                    "Returns a string value of the DateTime variable in the specified format. The format can be any combination of formatting values as shown below.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDateTime].ToString([formatString])\r\n" +
                    "\r\n" +
                    "Allowed formatting values:\r\n" +
                    "Day\r\n" +
                    "d, dd, ddd, dddd\r\n" +
                    "1, 01, Mon, Monday\r\n" +
                    "\r\n" +
                    "Month\r\n" +
                    "M, MM, MMM, MMMM\r\n" +
                    "1, 01, Jan, January\r\n" +
                    "\r\n" +
                    "Year\r\n" +
                    "y, yy, yyyy\r\n" +
                    "4, 14, 2014\r\n" +
                    "\r\n" +
                    "Hours\r\n" +
                    "h, hh, H, HH\r\n" +
                    "1, 01, 13, 13\r\n" +
                    "\r\n" +
                    "Minutes\r\n" +
                    "m, mm\r\n" +
                    "6, 06\r\n" +
                    "\r\n" +
                    "Seconds \r\n" +
                    "s, ss\r\n" +
                    "8, 08\r\n" +
                    "\r\n" +
                    "Milliseconds\r\n" +
                    "f, ff, fff, ffff, fffff, ffffff, fffffff\r\n" +
                    "6, 61, 615, 6157, 61574, 615743, 6157436\r\n" +
                    "\r\n" +
                    "AM/PM\r\n" +
                    "t, tt\r\n" +
                    "A, AM\r\n" +
                    "\r\n" +
                    "Era\r\n" +
                    "gg\r\n" +
                    "A.D.\r\n" +
                    "\r\n" +
                    "Time and Date Seperators\r\n" +
                    ":, /, -\r\n" +
                    ":, /, -\r\n" +
                    "\r\n" +
                    "UTC Offset\r\n" +
                    "z, zz, zzz\r\n" +
                    "+2, +02, +02:00\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "myDateTimeVariable.ToString(\"yyyy-M-d hh:mm tt zz\")";
            }
        }
    }
}
