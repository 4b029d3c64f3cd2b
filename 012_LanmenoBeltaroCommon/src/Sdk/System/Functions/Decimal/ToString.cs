/*
 * Defines the decimal formatting entry, which returns a string result. Its snippet is pre-filled
 * with a two-decimal format, and its help text compares several format strings.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.Decimal
{
    public class ToString : FunctionBase
    {
        public override Type ValidType { get { return typeof(decimal); } }
        /// <summary>
        /// The default "0.00" always prints exactly two fraction digits, so 3 becomes "3.00" and
        /// 0.5 becomes "0.50". The decimal separator follows the culture in effect when the
        /// generated call runs, so a culture that uses a comma would print "3,00".
        /// </summary>
        public override string Value { get { return "." + Method + "(\"0.00\")"; } }
        public override TypeInfo OutputType { get { return TypeInfo.StringType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a string representation of the decimal value using the specified format (if supplied).\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDecimal].ToString([formatString])\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "Where myDecimalVariable = 1.2\r\n" +
                    "myDecimalVariable.ToString(\"0.00\") will return 1.20\r\n" +
                    "myDecimalVariable.ToString(\"0.0#\") will return 1.2\r\n" +
                    "myDecimalVariable.ToString(\"0.##\") will return 1.2\r\n" +
                    "myDecimalVariable.ToString() will return 1.2";
            }
        }
    }
}
