using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    /// <summary>
    /// Returns an integer value of the number of characters in the preceding string.
    /// </summary>
    public class Length : FunctionBase
    {
        /// <summary>
        /// Gets <see cref="string"/> as the type that this function is valid for.
        /// </summary>
        public override Type ValidType => typeof(string);

        /// <summary>
        /// Gets the function format on variable expressions where this function will be valid.
        /// </summary>
        public override string Value => "." + this.Method;

        /// <summary>
        /// Gets <see cref="TypeInfo.Int64Type"/> as the output type of the function.
        /// </summary>
        public override TypeInfo OutputType => TypeInfo.Int64Type;

        /// <summary>
        /// Gets the method's description text.
        /// </summary>
        public override string Description => "Returns an integer value of the number of characters in the preceding string.\r\n" +
"\r\n" +
"Syntax:\r\n" +
"[baseString].Length\r\n" +
"\r\n" +
"Example usage:\r\n" +
"myStringVariable.Length\r\n" +
"(\"Some Words\").Length\r\n" +
"\r\n" +
"Notes:\r\n" +
"Spaces are counted as characters so <<(\"Some Words\").Length>> will return 10";
    }
}
