/*
 * Defines a decimal-to-double conversion entry. It accepts decimal bases, inserts a parameterless
 * snippet and reports a double result. Because it also flags itself for rewriting, its Rewrite
 * override supplies the replacement syntax node.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.Decimal
{
    public class ToDouble : FunctionBase
    {
        public override Type ValidType { get { return typeof(decimal); } }
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// A double holds about 15 to 17 significant digits, so a decimal with up to 28 or 29
        /// digits may come back rounded.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.DoubleType; } }
        public override bool RequireRewriting { get { return true; } }
        public override string Description
        {
            get
            {
                return
                    "Converts a decimal number to a double-precision floating-point number.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDecimal].ToDouble()\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "myDecimalVariable.ToDouble()";
            }
        }
        public override SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return RewriteToConvertMethod(node, "ToDouble");
        }
    }
}
