/*
 * Declares a function entry that accepts only string values and returns a 32-bit integer. Its
 * Rewrite hands each call to the inherited RewriteToParseMethod helper with int as the target
 * type.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class ToInt32 : FunctionBase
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
                return TypeInfo.Int32Type;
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
                return @"Converts a string value to a 32-bit signed integer.

Syntax:
[baseString].ToInt32()

Example usage:
myStringVariable.ToInt32()
""10"".ToInt32()";
            }
        }

        public override Microsoft.CodeAnalysis.SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return RewriteToParseMethod(node, typeof(int));
        }
    }
}
