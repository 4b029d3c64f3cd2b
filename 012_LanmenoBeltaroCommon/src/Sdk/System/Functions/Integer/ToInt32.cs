/*
 * Defines a narrowing conversion entry from a long base to a 32-bit integer. It supplies a
 * parameterless snippet and an Int32 result type, and flags the invocation for rewriting, which
 * its Rewrite override performs through a base class helper.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.Integer
{
    public class ToInt32 : FunctionBase
    {
        public override Type ValidType { get { return typeof(long); } }
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// The Int32 range is -2,147,483,648 to 2,147,483,647, so a long such as 3,000,000,000 has
        /// no Int32 equivalent.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.Int32Type; } }
        public override bool RequireRewriting { get { return true; } }
        public override string Description
        {
            get
            {
                return
                    "Converts a 64-bit signed integer to a 32-bit signed integer.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseInteger].ToInt32()\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "myIntegerVariable.ToInt32()";
            }
        }
        /// <summary>
        /// Passes the literal target name "ToInt32" to the shared helper rather than reading
        /// Method.
        /// </summary>
        public override SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return RewriteToConvertMethod(node, "ToInt32");
        }
    }
}
