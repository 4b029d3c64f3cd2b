/*
 * Defines the DateTime Date entry, which accepts a DateTime base, inserts a bare member access and
 * reports a DateTime result.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.DateTime
{
    public class Date : FunctionBase
    {
        public override Type ValidType { get { return typeof(global::System.DateTime); } }
        /// <summary>
        /// No parentheses are added because DateTime.Date is a property, so a Method value of Date
        /// gives ".Date".
        /// </summary>
        public override string Value { get { return "." + Method; } }
        /// <summary>
        /// The result is still a DateTime, with its time of day set to midnight.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.DateTimeType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a DateTime with time information stripped off.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDateTime].Date\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "myDateTimeVariable.Date";
            }
        }
    }
}
