/*
 * Defines the double formatting entry, which returns a string result. Its snippet is pre-filled
 * with a two-decimal format, and its help text contrasts several format strings.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.Double
{
    public class ToString : FunctionBase
    {
        public override Type ValidType { get { return typeof(double); } }
        /// <summary>
        /// The default "0.00" pads to two fraction digits, so 3 becomes "3.00". Doubles are binary,
        /// so a value like 0.125 may round unexpectedly at the second digit, and the separator
        /// follows the culture in effect when the call runs.
        /// </summary>
        public override string Value { get { return "." + Method + "(\"0.00\")"; } }
        public override TypeInfo OutputType { get { return TypeInfo.StringType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a string representation of the double value using the specified format (if supplied).\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDouble].ToString([formatString])\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "Where myDoubleVariable = 1.2\r\n" +
                    "myDoubleVariable.ToString(\"0.00\") will return 1.20\r\n" +
                    "myDoubleVariable.ToString(\"0.0#\") will return 1.2\r\n" +
                    "myDoubleVariable.ToString(\"0.##\") will return 1.2\r\n" +
                    "myDoubleVariable.ToString() will return 1.2";
            }
        }
    }
}
