/*
 * Declares a function entry for double values whose insertion text is ".ToDecimal()" and whose
 * output type is decimal, with matching help text. RequireRewriting is true, and Rewrite passes
 * the invocation syntax node and the name "ToDecimal" to FunctionBase.RewriteToConvertMethod,
 * returning the node that helper produces.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.Double
{
    public class ToDouble : FunctionBase
    {
        public override global::System.Type ValidType
        {
            get
            {
                return typeof(double);
            }
        }

        public override string Value
        {
            get
            {
                // Built from Method, so changing Method also changes the inserted text.
                return string.Format(".{0}()", this.Method);
            }
        }

        public override string Method
        {
            get
            {
                return "ToDecimal";
            }
        }

        public override TypeInfo OutputType
        {
            get
            {
                return TypeInfo.DecimalType;
            }
        }

        public override string Description
        {
            get
            {
                return
    @"Converts a double-precision floating-point number to a decimal number.

Syntax:
[baseDouble].ToDecimal()

Example usage:
myDoubleVariable.ToDecimal()";
            }
        }

        public override bool RequireRewriting
        {
            get
            {
                return true;
            }
        }

        public override SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return FunctionBase.RewriteToConvertMethod(node, "ToDecimal");
        }
    }
}
