/*
 * Parses an expression, strips its whitespace and multi-line comment trivia, and records the span
 * of every removed piece. Once the rewrite is done, each reference placeholder is moved left by
 * the total length of the removed trivia that ends at or before its start. For example, in "a +
 * b" with a placeholder at 5 for b, the removed spans end at 2 and 5 with a total length of 3, so
 * b moves to 2 in "a+b".
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain.Expressions.SyntaxRewriters
{
    /// <summary>
    /// Syntax rewriter to remove all trivia that is not useful in expression syntax.
    /// For e.g: Whitespace, Multiline comment.
    /// </summary> 
    internal class RemoveTriviaRewriter : CSharpSyntaxRewriter
    {
        /// <summary>
        /// The full span of each removed trivia in the original text. It is filled during the visit
        /// and read afterwards by GetModifiedReferencePlaceholders.
        /// </summary>
        private HashSet<TextSpan> triviaSpans;
        
        private RemoveTriviaRewriter() : base() 
        {
            triviaSpans = new HashSet<TextSpan>();
        }

        public override SyntaxTrivia VisitTrivia(SyntaxTrivia trivia)
        {
            trivia = base.VisitTrivia(trivia);

            var kind = trivia.Kind();
            if (kind == SyntaxKind.WhitespaceTrivia || kind == SyntaxKind.MultiLineCommentTrivia)
            {
                triviaSpans.Add(trivia.FullSpan);
                // Returning default drops the trivia from the rewritten tree. Other kinds, such as
                // end of line and single-line comments, are kept.
                return default;
            }

            return trivia;
        }

        public static void ExecuteRewriter(string expression, IList<TextSpan> referencePlaceholders, out string modifiedExpression, out IList<TextSpan> modifiedReferencePlaceholders)
        {
            var originalExpressionSyntax = SyntaxFactory.ParseExpression(expression);
            var removeTriviaRewriter = new RemoveTriviaRewriter();
            var modifiedExpressionSyntax = removeTriviaRewriter.Visit(originalExpressionSyntax) as ExpressionSyntax;

            // ToFullString keeps the trivia that was not removed, so the placeholder offsets match
            // this text.
            modifiedExpression = modifiedExpressionSyntax.ToFullString();
            modifiedReferencePlaceholders = removeTriviaRewriter.GetModifiedReferencePlaceholders(referencePlaceholders);
        }
        
        private IList<TextSpan> GetModifiedReferencePlaceholders(IList<TextSpan> referencePlaceholders)
        {
            // When nothing was removed, the same list is returned unchanged.
            if (!this.triviaSpans.Any())
                return referencePlaceholders;

            var modifiedReferencePlaceholders = new List<TextSpan>();
            foreach (var span in referencePlaceholders)
            {
                // Only trivia ending at or before the placeholder start moves it. The placeholder
                // length is kept as it is.
                int spanUpdateCount = this.triviaSpans.Where(ts => ts.End <= span.Start).Sum(ts => ts.Length); 
                modifiedReferencePlaceholders.Add(new TextSpan(span.Start - spanUpdateCount, span.Length));
            }

            return modifiedReferencePlaceholders;
        }
    }
}
