/*
 * Defines a DateTime function entry for adding months. It exposes constants for the accepted base
 * type, the snippet to insert, the DateTime result type and the help text.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.DateTime
{
    public class AddMonths : FunctionBase
    {
        public override Type ValidType { get { return typeof(global::System.DateTime); } }
        /// <summary>
        /// Produces the same shape as the concatenation used by the other Add entries;
        /// string.Format(".{0}(0)", "AddMonths") gives ".AddMonths(0)".
        /// </summary>
        public override string Value { get { return string.Format(".{0}(0)",Method); } }
        public override TypeInfo OutputType { get { return TypeInfo.DateTimeType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a DateTime which is the specified number of months ahead of the base DateTime.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDateTime].AddMonths([numberOfMonths])\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "myDateTimeVariable.AddMonths(2)";
            }
        }
    }
}
