/*
 * Defines the entry for trimming the start of a string base. It provides a parameterless snippet,
 * a string result type and help text.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class TrimStart : FunctionBase
    {
        public override Type ValidType { get { return typeof(string); } }
        /// <summary>
        /// With no arguments, TrimStart removes all leading white space, tabs and newlines as well
        /// as spaces. For example, "\t  ab  " becomes "ab  ", and the trailing spaces are kept.
        /// </summary>
        public override string Value { get { return "." + Method + "()"; } }
        public override TypeInfo OutputType { get { return TypeInfo.StringType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a string equal to the base string with all spaces removed from the beginning.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseString].TrimStart()\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "myStringVariable.TrimStart()\r\n" +
                    "(\"   Some Words    \").TrimStart()";
            }
        }
    }
}
