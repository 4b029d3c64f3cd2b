/*
 * Defines a double-to-Int64 conversion entry, which accepts double bases and reports an Int64
 * result. Unlike most entries it overrides Method itself, and it routes the invocation through the
 * base class rewriting helper.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.Double
{
    public class ToInt64 : FunctionBase
    {
        public override Type ValidType { get { return typeof(double); } }
        /// <summary>
        /// Because Method is overridden just below to return "ToInt64", this always yields
        /// ".ToInt64()"; the declaration order of the properties does not matter.
        /// </summary>
        public override string Value { get { return string.Format(".{0}()",Method); } }
        public override string Method { get { return "ToInt64"; } }
        /// <summary>
        /// A long holds no fraction and only values up to about plus or minus 9.2e18, while a
        /// double can also be NaN or infinite.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.Int64Type; } }
        public override string Description
        {
            get
            {
                return
                    "Converts a double value to a 64-bit signed integer.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[baseDouble].ToInt64()\r\n" +
                    "\r\n" +
                    "Example usage:\r\n" +
                    "myDoubleVariable.ToInt64()";
            }
        }
        public override bool RequireRewriting { get { return true; } }
        /// <summary>
        /// The literal "ToInt64" matches the overridden Method, so the snippet name and the rewrite
        /// target currently agree; change both together.
        /// </summary>
        public override SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return RewriteToConvertMethod(node, "ToInt64");
        }
    }
}
