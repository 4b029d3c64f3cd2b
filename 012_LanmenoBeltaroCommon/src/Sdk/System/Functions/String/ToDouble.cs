/*
 * Declares a function entry that accepts only string values and returns a double. Its Rewrite
 * hands each call to the inherited RewriteToParseMethod helper with double as the target type.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class ToDouble : FunctionBase
    {
        public override Type ValidType
        {
            get
            {
                return typeof(string);
            }
        }

        public override string Value
        {
            get
            {
                return "." + Method + "()";
            }
        }

        public override TypeInfo OutputType
        {
            get
            {
                return TypeInfo.DoubleType;
            }
        }

        public override bool RequireRewriting
        {
            get
            {
                // True here pairs with the Rewrite override below, which sends every call to the
                // shared parse rewrite.
                return true;
            }
        }

        public override string Description
        {
            get
            {
                return @"Converts a string value to a double-precision floating-point number.

Syntax:
[baseString].ToDouble()

Example usage:
myStringVariable.ToDouble()
""10.5"".ToDouble()";
            }
        }

        public override Microsoft.CodeAnalysis.SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            // Only the type argument differs from ToDecimal, ToInt32 and ToInt64, which share this
            // same helper.
            return RewriteToParseMethod(node, typeof(double));
        }
    }
}
