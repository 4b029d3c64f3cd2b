/*
 * Declares a function entry that accepts only string values and returns a 64-bit integer. Its
 * Rewrite hands each call to the inherited RewriteToParseMethod helper with long as the target
 * type.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class ToInt64 : FunctionBase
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
                return TypeInfo.Int64Type;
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
                return @"Converts a string value to a 64-bit signed integer.

Syntax:
[baseString].ToInt64()

Example usage:
myStringVariable.ToInt64()
""10"".ToInt64()";
            }
        }

        public override Microsoft.CodeAnalysis.SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return RewriteToParseMethod(node, typeof(long));
        }
    }
}
