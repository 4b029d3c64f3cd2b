/*
 * Defines the entry for trimming the end of a string base, with a parameterless snippet, a string
 * result type and help text.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class TrimEnd : FunctionBase
    {
        public override Type ValidType { get { return typeof(string); } }
        /// <summary>
        /// With no arguments, TrimEnd strips all trailing white space, not only spaces, so "
        /// ab\t\n" becomes "  ab" and the leading spaces stay.
        /// </summary>
        public override string Value { get { return "." + Method + "()"; } }
        public override TypeInfo OutputType { get { return TypeInfo.StringType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a string equal to the base string with all spaces removed from the end.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseString].TrimEnd()\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "myStringVariable.TrimEnd()\r\n" +
                    "(\"    Some Words    \").TrimEnd()";
            }
        }
    }
}
