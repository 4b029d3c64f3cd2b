/*
 * Defines the entry that turns a List<byte> base into a base64 string. Because it flags itself for
 * rewriting, Rewrite replaces the whole invocation with a call to System.Convert.ToBase64String
 * over an array copy of the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.List_Byte
{
    public class ToBase64 : FunctionBase
    {
        /// <summary>
        /// The exact closed type List&lt;byte&gt;, unlike the open List&lt;&gt; used by the general
        /// list entries.
        /// </summary>
        public override Type ValidType { get { return typeof(List<byte>); } }
        public override string Value { get { return "." + Method + "()"; } }
        public override TypeInfo OutputType { get { return TypeInfo.StringType; } }
        public override bool RequireRewriting { get { return true; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a base64 string from a sequence of bytes.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[List<Byte>].ToBase64()\r\n" +
                    "\r\n" +
                    "Example:\r\n" +
                    "listOfBytesVariable.ToBase64()";
            }
        }
        public override SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            // The invocation's callee must be a member access such as bytes.ToBase64. For any
            // other shape the as-cast yields null and the next statement throws a
            // NullReferenceException.
            var innerMemberAccess = node.Expression as MemberAccessExpressionSyntax;
            // Builds bytes.ToArray() from the receiver expression, because Convert.ToBase64String
            // takes a byte[] rather than a List<byte>.
            var toArrayInvocation = SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    innerMemberAccess.Expression,
                    SyntaxFactory.IdentifierName("ToArray")));

            // Produces System.Convert.ToBase64String(bytes.ToArray()), and any arguments on the
            // original call are not carried over. For example, a list holding 1, 2 and 3 yields
            // "AQID", and an empty list yields an empty string.
            return SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(
                SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    SyntaxFactory.IdentifierName("System"),
                    SyntaxFactory.IdentifierName("Convert")),
                SyntaxFactory.IdentifierName("ToBase64String")),
                SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(toArrayInvocation))));
        }
    }
}
