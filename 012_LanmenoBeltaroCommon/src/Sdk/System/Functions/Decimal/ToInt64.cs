/*
 * Defines a decimal-to-Int64 conversion entry. It accepts decimal bases, reports an Int64 result
 * and marks itself for rewriting, and its Rewrite override builds the replacement node.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.Decimal
{
    public class ToInt64 : FunctionBase
    {
        public override Type ValidType { get { return typeof(decimal); } }
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// The long range, about plus or minus 9.2e18, is far narrower than decimal's, and a long
        /// cannot hold a fractional part, so not every decimal has an exact long result.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.Int64Type; } }
        public override bool RequireRewriting { get { return true; } }
        public override string Description
        {
            get
            {
                return
                    "Converts a decimal value to a 64-bit signed integer.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDecimal].ToInt64()\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "myDecimalVariable.ToInt64()";
            }
        }
        /// <summary>
        /// Delegates to the base class's RewriteToConvertMethod, naming the target "ToInt64" as a
        /// literal rather than taking it from Method.
        /// </summary>
        public override SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return RewriteToConvertMethod(node, "ToInt64");
        }
    }
}
