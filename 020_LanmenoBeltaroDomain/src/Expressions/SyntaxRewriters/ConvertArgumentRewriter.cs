/*
 * Inserts explicit casts into method and indexer arguments when an expression's call does not
 * bind, so that it fits the single overload with a matching argument count. Execute adds the
 * reference placeholders to the tree, builds a semantic model over it and stores it in a field,
 * then visits the expression. Each visit method reads symbol and argument type information from
 * the untouched node, rewrites the children, and then rebuilds the argument list through
 * GetNewArguments. The rewritten expression is then placed back into the tree, and the placeholder
 * spans are computed again because the inserted casts change the text offsets.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.Beltaro.Domain.Expressions.SyntaxRewriters
{
    /// <summary>
    /// Syntax rewriter to convert x argument to target type if the proposed method is different from current method
    /// For e.g.
    /// cast int to long wherever applicable Split("a, b", 1, 2) => Split("a, b", 1, 2L)
    /// </summary>
    internal class ConvertArgumentRewriter : BaseRewriter
    {
        /// <summary>
        /// Set once per run in Execute and read by both visit methods, so the visitors work only
        /// after Execute has built it.
        /// </summary>
        SemanticModel model;

        /// <summary>
        /// The constructor is private so that each run goes through ExecuteRewriter and gets a
        /// fresh instance with its own model.
        /// </summary>
        private ConvertArgumentRewriter() { }

        public override void Execute(SyntaxTree evaluateTree, IList<TextSpan> referencePlaceholders, IEnumerable<string> referenceAssemblyLocations,
            out SyntaxTree modifiedTree, out IList<TextSpan> modifiedReferencePlaceholders)
        {
            // The placeholders must be in the tree before the model is built, or the model would
            // not describe the text being rewritten.
            evaluateTree = AddReferencePlaceholdersToTree(evaluateTree, referencePlaceholders);
            model = GetSemanticModel(evaluateTree, referenceAssemblyLocations);
            var canonicalExpressionSyntax = GetExpressionSyntax(evaluateTree);
            ExpressionSyntax rewrittenSyntaxNode = Visit(canonicalExpressionSyntax) as ExpressionSyntax;

            modifiedTree = ReplaceExpressionText(evaluateTree, canonicalExpressionSyntax, rewrittenSyntaxNode);
            modifiedReferencePlaceholders = GetReferencePlaceholdersFromTree(rewrittenSyntaxNode, referencePlaceholders);
        }

        public override SyntaxNode VisitElementAccessExpression(ElementAccessExpressionSyntax node)
        {
            // Symbol and type lookups are done before the base visit, because the semantic model
            // only knows nodes of its own tree and the rewritten node is no longer part of it.
            SymbolInfo symbolInfo = model.GetSymbolInfo(node);
            var arguments = node.ArgumentList.Arguments.Select(arg => model.GetTypeInfo(arg.Expression)).ToList();

            //First visit child nodes(to see if the reassigned arguments take us to the right index property)
            node = (ElementAccessExpressionSyntax)base.VisitElementAccessExpression(node);

            // Only if there are acquired method overloads, we need to convert arguments.
            if (!HasOverloads(symbolInfo))
                return node;

            // Find the method symbol via new tuned argument types.
            var proposedProperties = symbolInfo.CandidateSymbols
                .Where(candidateSymbol => candidateSymbol.Kind == SymbolKind.Property)
                .Select(candidateSymbol => new {symbol = candidateSymbol, propertySymbol = candidateSymbol as IPropertySymbol })
                .Where(a => a.propertySymbol.Parameters.Length == node.ArgumentList.Arguments.Count)
                .Select(a => a.propertySymbol);

            // With zero or several properties of the right arity, it cannot tell which one to
            // convert to, so the node is returned with only its children rewritten.
            if (proposedProperties.Count() != 1)
                return node;

            var newProperty = proposedProperties.First();
            // The arguments come from the rewritten node, while their types come from the original
            // one; both lists come from the same argument list, so the indexes match.
            var arg = GetNewArguments(node.ArgumentList.Arguments.Select(a => a).Zip(arguments, (argument, type) => Tuple.Create(argument, type)),
                        node.ArgumentList.Arguments.GetSeparators(),
                        (index) => newProperty.Parameters.ElementAt(index).Type);

            // The original bracket tokens are reused so their trivia and position in the text are
            // kept.
            return node.WithArgumentList(SyntaxFactory.BracketedArgumentList(node.ArgumentList.OpenBracketToken, arg, node.ArgumentList.CloseBracketToken));
        }

        /// <summary>
        /// Convert current syntax node arguments to new changed proposed method argument to where applicable.
        /// </summary>
        /// <param name="node">The syntax node to be visited.</param>
        /// <returns>The modified SyntaxNode.</returns>
        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            // Gets the current method symbol.
            SymbolInfo symbolInfo = model.GetSymbolInfo(node.Expression);
            // The converted types are taken here, before any child rewrite, so the comparison in
            // GetNewArguments uses the types as first bound.
            var arguments = node.ArgumentList.Arguments.Select(arg => model.GetTypeInfo(arg.Expression)).ToList();

            // First visit the child nodes, these nodes might be argument rewritten, and current method overloads will be changed.
            node = (InvocationExpressionSyntax)base.VisitInvocationExpression(node);

            // Only if there are acquired method overloads, we need to convert arguments.
            if (!HasOverloads(symbolInfo))
                return node;

            // Find the method symbol via new tuned argument types.
            var proposedMethods = symbolInfo.CandidateSymbols
                .Where(candidateSymbol => candidateSymbol.Kind == SymbolKind.Method)
                .Select(candidateSymbol => new { symbol = candidateSymbol, methodSymbol = candidateSymbol as IMethodSymbol})
                .Where(a => a.methodSymbol.Parameters.Length == node.ArgumentList.Arguments.Count)
                .Select(a => a.methodSymbol);

            // The same single-candidate rule as for indexers applies. For example, Split("a, b",
            // 1, 2) with one three-parameter overload whose last parameter is long gets its third
            // argument cast to that type.
            if (proposedMethods.Count() != 1)
                return node;

            var newMethod = proposedMethods.First();
            
            var arg = GetNewArguments(node.ArgumentList.Arguments.Select(a => a).Zip(arguments, (argument, type) => Tuple.Create(argument, type)),
                        node.ArgumentList.Arguments.GetSeparators(),
                        (index) => newMethod.Parameters.ElementAt(index).Type);

            // The original parentheses are reused so the surrounding text is kept.
            return node.WithArgumentList(SyntaxFactory.ArgumentList(node.ArgumentList.OpenParenToken, arg, node.ArgumentList.CloseParenToken));
        }

        /// <summary>
        /// Static entry point that runs a new instance each time, so the model from one expression
        /// never leaks into another.
        /// </summary>
        public static void ExecuteRewriter(SyntaxTree evaluateTree, IList<TextSpan> referencePlaceholders,
            IEnumerable<string> referenceAssemblyLocations, out SyntaxTree modifiedTree, out IList<TextSpan> modifiedReferencePlaceholders)
        {
            new ConvertArgumentRewriter().Execute(evaluateTree, referencePlaceholders, referenceAssemblyLocations, out modifiedTree, out modifiedReferencePlaceholders);
        }

        private static SeparatedSyntaxList<ArgumentSyntax> GetNewArguments(IEnumerable<Tuple<ArgumentSyntax, TypeInfo>> arguments, 
            IEnumerable<SyntaxToken> separators, Func<int, ITypeSymbol> getProposedTypeSymbol)
        {
            var newArguments =  new SeparatedSyntaxList<ArgumentSyntax>();   
            
            int index = 0;
            
            foreach (var arg in arguments)
            {
                // The index grows for every argument, whether or not it is converted, so it always
                // points at the parameter in the same position.
                var proposedTypeSymbol = getProposedTypeSymbol(index++);

                // An argument whose converted type already equals the parameter type is kept as it
                // is.
                if (!SymbolEqualityComparer.Default.Equals(proposedTypeSymbol, arg.Item2.ConvertedType))
                {
                    // A cast is added only when both symbols map to runtime types and the argument
                    // type can be cast to the parameter type. Otherwise the argument is kept
                    // unchanged, and the call still fails to bind as before.
                    if (arg.Item2.ConvertedType.TryGetType(out var originalNeededType)
                        && proposedTypeSymbol.TryGetType(out var neededType)
                        && originalNeededType.IsCastableTo(neededType, out var isImplicit))
                    {
                        newArguments = newArguments.Add(GetConvertedCastArgument(arg.Item1, proposedTypeSymbol));
                        continue;
                    }
                }

                newArguments = newArguments.Add(arg.Item1);
            }

            return newArguments;
        }

        /// <summary>
        /// Wraps the argument in parentheses and calls ToCharArray on it, so that x becomes
        /// (x).ToCharArray().
        /// </summary>
        private static ArgumentSyntax GetToCharArrayArgument(ArgumentSyntax argument)
        {
            var parenthesizedExpressionSyntax = SyntaxFactory.ParenthesizedExpression(argument.Expression);

            return argument.WithExpression(SyntaxFactory.InvocationExpression(
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression, parenthesizedExpressionSyntax,
                    SyntaxFactory.IdentifierName("ToCharArray"))));
        }

        private static ArgumentSyntax GetConvertedCastArgument(ArgumentSyntax argument, ITypeSymbol castTypeSymbol)
        {
            // The cast type is parsed back from the symbol's display text.
            var castTypeSyntax = SyntaxFactory.ParseTypeName(castTypeSymbol.ToString());
            // The parentheses make the cast apply to the whole argument: a + b becomes (T)(a + b)
            // and not (T)a + b.
            var parenthesizedExpressionSyntax = SyntaxFactory.ParenthesizedExpression(argument.Expression);

            return argument.WithExpression(SyntaxFactory.CastExpression(castTypeSyntax, parenthesizedExpressionSyntax));
        }

        private static bool HasOverloads(SymbolInfo symbolInfo)
        {
            // Calls that bind normally have no candidate reason and are left alone. Only a failed
            // overload resolution that still lists candidates is worth converting.
            return symbolInfo.CandidateReason == CandidateReason.OverloadResolutionFailure && symbolInfo.CandidateSymbols.Any();
        }
    }
}
