/*
 * Defines the DateTime entry that converts the base value to UTC and reports a DateTime result,
 * with a snippet and help text as constants.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.DateTime
{
    public class ToUniversalTime : FunctionBase
    {
        public override Type ValidType { get { return typeof(global::System.DateTime); } }
        /// <summary>
        /// Empty parentheses are added because ToUniversalTime is a method with no parameters,
        /// giving ".ToUniversalTime()" when Method yields that name.
        /// </summary>
        public override string Value { get { return "." + Method + "()"; } }
        public override string Description
        {
            get
            {
                return
                    "Converts the value of the current DateTime object to Coordinated Universal Time (UTC).\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDateTime].ToUniversalTime()\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "myDateTimeVariable.ToUniversalTime()";
            }
        }
        /// <summary>
        /// In .NET, a value whose Kind is Utc comes back unchanged, while a value whose Kind is
        /// Local or Unspecified is treated as local time and shifted by the local offset.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.DateTimeType; } }
    }
}
