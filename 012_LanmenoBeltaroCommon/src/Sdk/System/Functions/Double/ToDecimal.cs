/*
 * Defines a double-to-decimal conversion entry. It accepts double bases, reports a decimal result
 * and requires rewriting, which its Rewrite override performs through a base class helper.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.Double
{
    public class ToDecimal : FunctionBase
    {
        public override Type ValidType { get { return typeof(double); } }
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// Not every double has a decimal equivalent. NaN, the infinities and magnitudes above
        /// about 7.9e28 are outside the decimal range.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.DecimalType; } }
        public override bool RequireRewriting { get { return true; } }
        public override string Description
        {
            get
            {
                return
                    "Converts a double-precision floating-point number to a decimal number.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDouble].ToDecimal()\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "myDoubleVariable.ToDecimal()";
            }
        }
        /// <summary>
        /// Passes the literal target name "ToDecimal" to the base class helper, which builds the
        /// replacement node from the original invocation.
        /// </summary>
        public override SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return RewriteToConvertMethod(node, "ToDecimal");
        }
    }
}
