/*
 * Defines the string upper-casing entry, which accepts string bases, inserts a parameterless
 * snippet and reports a string result.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class ToUpper : FunctionBase
    {
        public override Type ValidType { get { return typeof(string); } }
        /// <summary>
        /// The snippet is ".ToUpper()". The parameterless String.ToUpper follows the current
        /// culture's casing rules, so under a Turkish culture "i" becomes "İ" rather than "I".
        /// </summary>
        public override string Value { get { return "." + Method + "()"; } }
        public override TypeInfo OutputType { get { return TypeInfo.StringType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a string equal to the base string but all in upper case.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseString].ToUpper()\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "myStringVariable.ToUpper()\r\n" +
                    "(\"Some Words\").ToUpper()";
            }
        }
    }
}
