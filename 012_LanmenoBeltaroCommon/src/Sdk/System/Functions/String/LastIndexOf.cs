using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    /// <summary>
    /// Returns the character index of the last occurence of a reference string inside a base string. If the 
    /// reference string is not in the base string then -1 is returned.
    /// </summary>
    public class LastIndexOf : FunctionBase
    {
        /// <summary>
        /// Gets <see cref="string"/> as the type that this function is valid for.
        /// </summary>
        public override Type ValidType => typeof(string);

        /// <summary>
        /// Gets the function format on variable expressions where this function will be valid.
        /// </summary>
        public override string Value => "." + this.Method + "(\"\")";

        /// <summary>
        /// Gets <see cref="TypeInfo.Int64Type"/> as the output type of the function.
        /// </summary>
        public override TypeInfo OutputType => TypeInfo.Int64Type;

        /// <summary>
        /// Gets the method's description text.
        /// </summary>
        public override string Description => "Returns the character index of the last occurence of a reference string inside a base string. If the reference string is not in the base string then -1 is returned.\r\n" +
"\r\n" +
"If a start index is specified, all occurences of the reference string after that index will be ignored.\r\n" +
"\r\n" +
"Syntax:\r\n" +
"[baseString].LastIndexOf([referenceString], [(optional)startIndex])\r\n" +
"\r\n" +
"Example usages: \r\n" +
"myStringVariable.LastIndexOf(\"Some Words\")\r\n" +
"myStringVariable.LastIndexOf(anotherStringVariable)\r\n" +
"(\"Some Words\").LastIndexOf(myStringVariable)\r\n" +
"(\"Some Words\").LastIndexOf(\"Words\")\r\n" +
"\r\n" +
"myStringVariable.LastIndexOf(\"Some Words\", 3)\r\n" +
"myStringVariable.LastIndexOf(anotherStringVariable, 10)\r\n" +
"(\"Some Words\").LastIndexOf(myStringVariable, 5)\r\n" +
"(\"Some Words\").LastIndexOf(\"Words\", 4)\r\n" +
"\r\n" +
"Notes:\r\n" +
"This check is case sensitive so <<(\"Some Words\").LastIndexOf(\"Words\")>> will return 5 while <<(\"Some Words\").LastIndexOf(\"words\")>> will return -1.";
    }
}
