using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.DateTime
{
    public class Year : FunctionBase
    {
        /// <summary>
        /// The global:: prefix is needed because this namespace is itself named DateTime and would
        /// otherwise hide System.DateTime.
        /// </summary>
        public override Type ValidType { get { return typeof(global::System.DateTime); } }
        /// <summary>
        /// Year is a property, so the inserted text has no parentheses.
        /// </summary>
        public override string Value { get { return "." + Method; } }
        /// <summary>
        /// Declared as Int64 even though the property yields an int.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.Int64Type; } }
        public override string Description
        {
            get
            {
                return
                    "Returns an integer value specifying the year value captured in the base DateTime.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDateTime].Year\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "myDateTimeVariable.Year";
            }
        }
    }
}
