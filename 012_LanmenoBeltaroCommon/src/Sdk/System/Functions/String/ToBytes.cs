/*
 * Declares a function entry that accepts only string values and yields a List<byte>. Its Rewrite
 * replaces the call x.ToBytes() with an encoding call on x whose byte array is then turned into a
 * list. It also supplies the call text to insert after a value and the matching help text.
 */
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class ToBytes : FunctionBase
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
                // This matches the rewritten expression: GetBytes returns byte[], and ToList turns
                // it into List<byte>.
                return TypeInfo.CreateKnownType(typeof(List<byte>));
            }
        }

        public override bool RequireRewriting
        {
            get
            {
                // True here pairs with the Rewrite override below, which replaces every ToBytes
                // call regardless of its arguments.
                return true;
            }
        }

        public override string Description
        {
            get
            {
                return @"Converts a string value to a list of byte using the default encoding.

Syntax:
[baseString].ToBytes()

Example usage:
myStringVariable.ToBytes()
""10"".ToBytes()";
            }
        }

        /// <summary>
        /// This builds System.Text.Encoding.Default.GetBytes(target).ToList(), so "10".ToBytes()
        /// becomes System.Text.Encoding.Default.GetBytes("10").ToList(). Any arguments given to
        /// ToBytes are dropped. The target comes from node.Expression as a member access, so the
        /// call must have the shape x.ToBytes(). ToList is an extension method, so the generated
        /// code relies on System.Linq being in scope. Encoding.Default is the ANSI code page on
        /// .NET Framework and UTF-8 on .NET Core. Unlike Split, no NormalizeWhitespace is applied.
        /// </summary>
        public override Microsoft.CodeAnalysis.SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            return SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    SyntaxFactory.InvocationExpression(
                        SyntaxFactory.MemberAccessExpression(
                            SyntaxKind.SimpleMemberAccessExpression,
                            SyntaxFactory.MemberAccessExpression(
                                SyntaxKind.SimpleMemberAccessExpression,
                                SyntaxFactory.MemberAccessExpression(
                                    SyntaxKind.SimpleMemberAccessExpression,
                                    SyntaxFactory.MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        SyntaxFactory.IdentifierName("System"),
                                        SyntaxFactory.IdentifierName("Text")),
                                    SyntaxFactory.IdentifierName("Encoding")),
                                SyntaxFactory.IdentifierName("Default")),
                            SyntaxFactory.IdentifierName("GetBytes")))
                        .WithArgumentList(
                            SyntaxFactory.ArgumentList(
                                SyntaxFactory.SingletonSeparatedList(
                                    SyntaxFactory.Argument((node.Expression as MemberAccessExpressionSyntax).Expression)))),
                    SyntaxFactory.IdentifierName("ToList")));
        }
    }
}
