using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    /// <summary>
    /// Returns a new string which is equal to the base string with the reference string inserted at the specified index.
    /// </summary>
    public class Insert : FunctionBase
    {
        /// <summary>
        /// Gets <see cref="string"/> as the type that this function is valid for.
        /// </summary>
        public override Type ValidType => typeof(string);

        /// <summary>
        /// Gets the function format on variable expressions where this function will be valid.
        /// </summary>
        public override string Value => "." + this.Method + "(0, \"\")";

        /// <summary>
        /// Gets <see cref="TypeInfo.StringType"/> as the output type of the function.
        /// </summary>
        public override TypeInfo OutputType => TypeInfo.StringType;

        /// <summary>
        /// Gets the method's description text.
        /// </summary>
        public override string Description => "Returns a new string which is equal to the base string with the reference string inserted at the specified index.\r\n" +
"\r\n" +
"Syntax:\r\n" +
"[baseString].Insert([startIndex], [referenceString])\r\n" +
"\r\n" +
"Example usages: \r\n" +
"myStringVariable.Insert(2, \"Some Words\")\r\n" +
"myStringVariable.Insert(5, anotherStringVariable)\r\n" +
"(\"Some Words\").Insert(3, myStringVariable)\r\n" +
"(\"Some Words\").Insert(2, \"Words\")\r\n" +
"\r\n" +
"Notes:\r\n" +
"If the specified start index is less than 0 or more than the length of the base string then an exception will be thrown, so <<(\"Some Words\").Insert(4, \"WORDS\")>> will return \"Some WORDS Words\" while <<(\"Some Words\").Insert(20, \"WORDS\")>> will throw an exception.";
    }
}
