/*
 * Declares a function entry that accepts only string values and returns a decimal. Its Rewrite
 * hands each call to the inherited RewriteToParseMethod helper with decimal as the target type.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class ToDecimal : FunctionBase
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
                return TypeInfo.DecimalType;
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
                return @"Converts a string value to a decimal number.

Syntax:
[baseString].ToDecimal()

Example usage:
myStringVariable.ToDecimal()
""10.5"".ToDecimal()";
            }
        }

        public override Microsoft.CodeAnalysis.SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return RewriteToParseMethod(node, typeof(decimal));
        }
    }
}
