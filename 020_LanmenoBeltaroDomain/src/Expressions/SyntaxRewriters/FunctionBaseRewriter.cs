using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.System.Functions;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.Beltaro.Domain.Expressions.SyntaxRewriters
{
    /// <summary>
    /// Syntax rewriter to convert the source expression to revised expression where applicable
    /// For e.g.
    /// setlocaldate(new DateTime(2013, 09, 18), "dddd, MMMM dd, yyyy") => DateToString(new DateTime(2013, 09, 18), "dddd, MMMM dd, yyyy") 
    /// </summary> 

    internal class FunctionBaseRewriter : BaseRewriter
    {
        SemanticModel model;

        private FunctionBaseRewriter() { }

        public override void Execute(SyntaxTree evaluateTree, IList<TextSpan> referencePlaceholders, IEnumerable<string> referenceAssemblyLocations,
            out SyntaxTree modifiedTree, out IList<TextSpan> modifiedReferencePlaceholders)
        {
            evaluateTree = AddReferencePlaceholdersToTree(evaluateTree, referencePlaceholders);
            model = GetSemanticModel(evaluateTree, referenceAssemblyLocations);
            var canonicalExpressionSyntax = GetExpressionSyntax(evaluateTree);
            ExpressionSyntax rewrittenSyntaxNode = Visit(canonicalExpressionSyntax) as ExpressionSyntax;

            modifiedTree = ReplaceExpressionText(evaluateTree, canonicalExpressionSyntax, rewrittenSyntaxNode);
            modifiedReferencePlaceholders = GetReferencePlaceholdersFromTree(rewrittenSyntaxNode, referencePlaceholders);
        }

        /// <summary>
        /// Check whether current invocation expression is rewrite required function and rewrite it
        /// only if it is function base expression. For e.g: Min.On(object[] objs) converted to LINQ
        /// rewrite is happened 
        /// </summary>
        /// <param name="node">The syntax node to be visited.</param>
        /// <returns>The modified SyntaxNode.</returns>
        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            FunctionBase functionBase = null;         
            if (node.Expression is MemberAccessExpressionSyntax memberAccessExpression)
            {
                // This must run before the children are visited, because the model only knows
                // nodes of the original tree.
                TypeInfo typeInfo = model.GetTypeInfo(memberAccessExpression.Expression);

                // Check whether the function exist in current .net type
                if (typeInfo.Type.TryGetType(out Type classType))
                    functionBase = FunctionBase.GetSystemFunctions(classType)
                                               .FirstOrDefault(f => f.Name == memberAccessExpression.Name.ToString()
                                               && f.RequireRewriting);
                else
                    functionBase = FindUniqueFunctionBaseWithRewriting(memberAccessExpression.Name.ToString());
            }

            // Children are rewritten first, so nested helper calls are already in their rewritten
            // form when this call is rewritten.
            node = (InvocationExpressionSyntax)base.VisitInvocationExpression(node);
            // functionBase stays null for invocations that are not member accesses, so plain calls
            // are only visited, never rewritten.
            if (functionBase != null)           
                return functionBase.Rewrite(node);
          
            return node;
        }

        public static void ExecuteRewriter(SyntaxTree evaluateTree, IList<TextSpan> referencePlaceholders,
            IEnumerable<string> referenceAssemblyLocations, out SyntaxTree modifiedTree, out IList<TextSpan> modifiedReferencePlaceholders)
        {
            new FunctionBaseRewriter().Execute(evaluateTree, referencePlaceholders, referenceAssemblyLocations, out modifiedTree, out modifiedReferencePlaceholders);
        }

        /// <summary>
        /// Find rewritable FunctionBase only if the passed expression name is unique
        /// in the FunctionBase collection (i.e) Same name expression not exist in
        /// other class. Because, if we rewrite the another class, which may break
        /// the semantic.
        /// </summary>
        /// <param name="expressionName"></param>
        /// <returns></returns>
        private static FunctionBase FindUniqueFunctionBaseWithRewriting(string expressionName)
        {
            var functionBases = FunctionBase.AllSystemFunctions.Where(f => f.Name == expressionName);
            // When no function or more than one function shares the name, nothing is rewritten,
            // since the receiver type could not be resolved to choose among them.
            if (functionBases.Count() != 1)
                return null;

            // Even a unique name returns null when that function does not require rewriting.
            return functionBases.FirstOrDefault(f => f.RequireRewriting);
        }
    }
}
