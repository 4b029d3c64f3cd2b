/*
 * Declares a function entry that accepts only string values and returns a list, together with a
 * syntax rewrite for calls that pass a single string separator. Rewrite checks that the call has
 * exactly one argument. It then checks whether that argument is a string literal or resolves to a
 * type named String. Only then does RewriteExpression rebuild the call as the
 * string-array-plus-options overload of Split. Resolving a non-literal argument's type requires
 * GetSemanticModel, which builds a one-tree compilation each time it is called. Calls with no
 * argument, a char argument or several arguments are returned unchanged.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class Split : FunctionBase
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
                // This inserts a call with no arguments, the form the help gives for splitting on
                // spaces.
                return "." + Method + "()";
            }
        }

        public override TypeInfo OutputType
        {
            get
            {
                // The result is declared as a non-generic IList. For an unrewritten call, the
                // runtime value is the string[] that Split returns, which implements IList.
                return TypeInfo.CreateKnownType(typeof(IList));
            }
        }

        public override bool RequireRewriting
        {
            get
            {
                // True here pairs with the Rewrite override below, which replaces calls that pass
                // a single string argument.
                return true;
            }
        }

        public override string Description
        {
            get
            {
                return @"Returns a list of strings which contains the base string split up on each space character. If a character is specified, then the string will be split on that character instead of on space.

Syntax:
[baseString].Split([(optional)character])

Example usages: 
myStringVariable.Split()
myStringVariable.Split('$')
(""Some Words"").Split()
(""Some Words"").Split('W')";
            }
        }

        /// <summary>
        /// This returns either a newly built invocation or the original node. The original is
        /// returned whenever the argument count is not one, or when the single argument is not a
        /// string.
        /// </summary>
        public override SyntaxNode Rewrite(InvocationExpressionSyntax node)
        {
            // Calls such as x.Split() or x.Split('a', 'b') fail this test and fall through
            // unchanged.
            if (node.ArgumentList.Arguments.Count == 1)
            {
                // A literal such as "ab" is rewritten immediately, without the cost of building a
                // semantic model.
                if (node.ArgumentList.Arguments[0].Expression.Kind() == SyntaxKind.StringLiteralExpression)
                {
                    return RewriteExpression(node);
                }
                else
                {
                    // Variables and other expressions need their type resolved. A char literal
                    // such as '$' reaches this branch, reports Char and stays unchanged.
                    var semanticModel = GetSemanticModel(node.SyntaxTree);
                    // Only the simple type name is compared. The ?. operator turns an unresolved
                    // type into null, which fails the test and leaves the call as written.
                    if (semanticModel.GetTypeInfo(node.ArgumentList.Arguments[0].Expression).Type?.Name == "String")
                    {
                        return RewriteExpression(node);
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// This builds target.Split(System.Linq.Enumerable.Repeat(arg, 1).ToArray(),
        /// System.StringSplitOptions.None). The single string becomes a one-element string[], which
        /// selects the string-array overload. For example, s.Split("--") becomes that form with
        /// "--", and "a--b" yields ["a", "b"]. The target is taken from node.Expression as a member
        /// access, so the call must have the shape x.Split(...).
        /// </summary>
        private SyntaxNode RewriteExpression(InvocationExpressionSyntax node)
        {
            // None keeps empty entries: "a----b" split on "--" gives ["a", "", "b"]. Namespaces
            // are fully qualified so the output does not depend on using directives.
            // NormalizeWhitespace gives the generated tokens standard spacing.
            return SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    (node.Expression as MemberAccessExpressionSyntax).Expression,
                    SyntaxFactory.IdentifierName("Split")))
                .WithArgumentList(
                    SyntaxFactory.ArgumentList(
                        SyntaxFactory.SeparatedList<ArgumentSyntax>(
                            new SyntaxNodeOrToken[]{
                                SyntaxFactory.Argument(
                                    SyntaxFactory.InvocationExpression(
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.InvocationExpression(
                                                SyntaxFactory.MemberAccessExpression(
                                                    SyntaxKind.SimpleMemberAccessExpression,
                                                    SyntaxFactory.MemberAccessExpression(
                                                        SyntaxKind.SimpleMemberAccessExpression,
                                                        SyntaxFactory.MemberAccessExpression(
                                                            SyntaxKind.SimpleMemberAccessExpression,
                                                            SyntaxFactory.IdentifierName("System"),
                                                            SyntaxFactory.IdentifierName("Linq")),
                                                    SyntaxFactory.IdentifierName("Enumerable")),
                                                SyntaxFactory.IdentifierName("Repeat")))
                                            .WithArgumentList(
                                                SyntaxFactory.ArgumentList(
                                                    SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                                        new SyntaxNodeOrToken[]{
                                                            SyntaxFactory.Argument(
                                                                node.ArgumentList.Arguments
                                                                    .Select(arg => arg.Expression)
                                                                    .FirstOrDefault()),
                                                            SyntaxFactory.Token(
                                                                SyntaxKind.CommaToken),
                                                            SyntaxFactory.Argument(
                                                                SyntaxFactory.LiteralExpression(
                                                                    SyntaxKind.NumericLiteralExpression,
                                                                    SyntaxFactory.Literal(1)))}))),
                                        SyntaxFactory.IdentifierName("ToArray")))),
                                SyntaxFactory.Token(
                                    SyntaxKind.CommaToken),
                                SyntaxFactory.Argument(
                                    SyntaxFactory.MemberAccessExpression(
                                        SyntaxKind.SimpleMemberAccessExpression,
                                        SyntaxFactory.MemberAccessExpression(
                                            SyntaxKind.SimpleMemberAccessExpression,
                                            SyntaxFactory.IdentifierName("System"),
                                            SyntaxFactory.IdentifierName("StringSplitOptions")),
                                        SyntaxFactory.IdentifierName("None")))}))).NormalizeWhitespace();
        }

        /// <summary>
        /// This creates a fresh compilation named "Expression" that contains only this tree and
        /// references only the assembly holding object. Core types such as String therefore
        /// resolve, but types from other assemblies do not.
        /// </summary>
        private static SemanticModel GetSemanticModel(SyntaxTree syntaxTree)
        {
            var comp = CSharpCompilation.Create("Expression")
                .AddSyntaxTrees(syntaxTree)
                .AddReferences(MetadataReference.CreateFromFile(typeof(object).Assembly.Location));
            return comp.GetSemanticModel(syntaxTree);
        }
    }
}
