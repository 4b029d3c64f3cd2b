/*
 * Defines a DateTime function entry for adding milliseconds. Its properties return fixed values
 * for the accepted base type, the snippet to insert, the result type and the help text.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.DateTime
{
    public class AddMilliseconds : FunctionBase
    {
        public override Type ValidType { get { return typeof(global::System.DateTime); } }
        /// <summary>
        /// Appends a single zero argument as a placeholder, so a Method value of AddMilliseconds
        /// gives ".AddMilliseconds(0)".
        /// </summary>
        public override string Value { get { return "." + Method + "(0)"; } }
        public override TypeInfo OutputType { get { return TypeInfo.DateTimeType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a DateTime which is the specified number of milliseconds ahead of the base DateTime.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDateTime].AddMilliseconds([numberOfMilliseconds])\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "myDateTimeVariable.AddMilliseconds(2)";
            }
        }
    }
}
