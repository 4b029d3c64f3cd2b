/*
 * Marks each reference span inside an expression with a syntax annotation, so that the spans can
 * be found again after a subclass rewrites the expression. GetExpressionSyntax finds the
 * initializer of the local declared as ExpressionCode.LocalDeclarationName.
 * AddReferencePlaceholdersToTree annotates the nodes at the given spans and puts the annotated
 * expression back into the tree. After a subclass's Execute rewrites the tree,
 * GetReferencePlaceholdersFromTree reads the annotations back and returns the new spans. Both
 * steps measure spans from the expression's start and must use the same annotation kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace Lanmeno.Beltaro.Domain.Expressions.SyntaxRewriters
{
    /// <summary>
    /// Rewrites the local declaration statement to mark the references with annotations.
    /// </summary>
    internal abstract class BaseRewriter : CSharpSyntaxRewriter
    {
        /// <summary>
        /// Shared by the annotating and reading steps, so both must use this same kind string.
        /// </summary>
        private const string refMarkerAnnotationKind = "REFMARKER";

        public abstract void Execute(SyntaxTree evaluateTree, IList<TextSpan> referencePlaceholders, IEnumerable<string> referenceAssemblyLocations,
            out SyntaxTree modifiedTree, out IList<TextSpan> modifiedReferencePlaceholders);

        /// <summary>
        /// Gets the expression syntax.
        /// </summary>
        protected static ExpressionSyntax GetExpressionSyntax(SyntaxTree evaluateTree)
        {
            // Needs at least one single-variable declaration with that name, and it must have an
            // initializer; First throws if none matches.
            return (from declarationNode in evaluateTree.GetRoot(default(CancellationToken)).DescendantNodes().OfType<LocalDeclarationStatementSyntax>()
                    where declarationNode.Declaration.Variables.Count == 1 && declarationNode.Declaration.Variables[0].Identifier.Text == ExpressionCode.LocalDeclarationName
                    select declarationNode.Declaration.Variables[0].Initializer.Value)
                .First();
        }

        /// <summary>
        /// Adds the reference placeholders to the tree.
        /// </summary>
        protected static SyntaxTree AddReferencePlaceholdersToTree(SyntaxTree evaluateTree, IList<TextSpan> referencePlaceholders)
        {
            if (!referencePlaceholders.Any())
                return evaluateTree;

            ExpressionSyntax expressionSyntax = GetExpressionSyntax(evaluateTree);

            foreach (TextSpan placeholder in referencePlaceholders)
            {
                // need to add this to the start span of the expression
                int spanStart = expressionSyntax.SpanStart;

                // create a new span for locating the placeholder in the tree
                TextSpan annotationSpan = new TextSpan(placeholder.Start + spanStart, placeholder.Length);

                // find the node at the span location
                SyntaxNode nodeAtPlaceholder = expressionSyntax.FindNode(annotationSpan, false, true);

                if (nodeAtPlaceholder == null)
                {
                    throw new Exception(string.Format("Cannot locate node at position {0}.", placeholder));
                }

                // add an annotation to the node
                var newNode = nodeAtPlaceholder.WithAdditionalAnnotations(
                    new SyntaxAnnotation(refMarkerAnnotationKind, RefMarker.Create(placeholder).ToString()));

                // ReplaceNode returns a new expression, so it is reassigned to keep the
                // annotations from earlier iterations.
                expressionSyntax = expressionSyntax.ReplaceNode(nodeAtPlaceholder, newNode);
            }

            // replace the node in the tree
            return ReplaceExpressionNode(evaluateTree, expressionSyntax);
        }

        /// <summary>
        /// Gets the node references using the marked nodes in the tree.
        /// </summary>
        protected static IList<TextSpan> GetReferencePlaceholdersFromTree(ExpressionSyntax modifiedExpressionSyntax, IList<TextSpan> referencePlaceholders)
        {
            int spanStart = modifiedExpressionSyntax.SpanStart;

            var referencePlaceholderNodes = modifiedExpressionSyntax.GetAnnotatedNodes(refMarkerAnnotationKind);

            // A rewrite that drops or duplicates an annotated node fails here.
            if (referencePlaceholderNodes.Count() != referencePlaceholders.Count)
            {
                throw new Exception("Rewritten node does not contain all the references.");
            }

            var result = new List<TextSpan>();

            // Nodes are sorted by position so the i-th node pairs with the i-th placeholder; the
            // input placeholders must therefore be in start order.
            var annotatedNodes = referencePlaceholderNodes.OrderBy(sn => sn.SpanStart);
            int count = annotatedNodes.Count();

            for (int i = 0; i < count; i++)
            {
                SyntaxNode node = annotatedNodes.ElementAt(i);
                // The annotation data is a string, which the cast turns back into a RefMarker
                // through the implicit string operator.
                var mark = (RefMarker) node.GetAnnotations(refMarkerAnnotationKind).First().Data;

                // The marker must hold the same span that was given for this position.
                if (!mark.Span.Equals(referencePlaceholders.ElementAt(i)))
                    throw new Exception("Placeholders does not match.");

                // A reference may move during rewriting but must keep its length.
                if (node.Span.Length != mark.Span.Length)
                    throw new Exception("Reference was changed during rewriting.");

                // The result is measured from the new expression's start, so a node at 57 in an
                // expression starting at 50 gives start 7.
                result.Add(new TextSpan(node.SpanStart - spanStart, node.Span.Length));
            }

            return result;
        }

        /// <summary>
        /// Gets the semantic model.
        /// </summary>
        protected static SemanticModel GetSemanticModel(SyntaxTree syntaxTree, IEnumerable<string> referenceAssemblyLocations)
        {
            // The compilation holds only this tree and the metadata references loaded from the
            // given file paths.
            Compilation compilation = CSharpCompilation.Create("Expression")
                .AddSyntaxTrees(syntaxTree)
                .AddReferences(referenceAssemblyLocations.Select(ra => MetadataReference.CreateFromFile(ra)));
            return compilation.GetSemanticModel(syntaxTree);
        }

        /// <summary>
        /// Replaces the original expression text with modified text and returns a new syntax tree.
        /// </summary>
        protected static SyntaxTree ReplaceExpressionText(SyntaxTree currentTree, ExpressionSyntax originalSyntax, ExpressionSyntax modifiedSyntax)
        {
            // Identical text, trivia included, returns the same tree without reparsing.
            if (originalSyntax.ToFullString() == modifiedSyntax.ToFullString())
                return currentTree;

            // One text change over the full span, trivia included, replaces the expression, and
            // the tree is then reparsed from the changed text.
            return currentTree.WithChangedText(currentTree.GetText(default(CancellationToken)).WithChanges(new[]
            {
                new TextChange(originalSyntax.FullSpan, modifiedSyntax.ToFullString())
            }));
        }

        private static SyntaxTree ReplaceExpressionNode(SyntaxTree currentTree, ExpressionSyntax modifiedExpressionSyntax)
        {
            // Finds the current expression by its declaration name and swaps in the modified one.
            return currentTree.GetRoot(default(CancellationToken))
                .ReplaceNode(GetExpressionSyntax(currentTree), modifiedExpressionSyntax)
                .SyntaxTree;
        }

        /// <summary>
        /// RefMarker is used as a marker to identify references nodes.
        /// </summary>
        private class RefMarker
        {
            private RefMarker(TextSpan span)
            {
                Span = span;
            }

            public TextSpan Span { get; set; }

            public override string ToString()
            {
                // Writes "start,length", so span (3,5) becomes "3,5", which the string operator
                // below parses back.
                return $"{Span.Start},{Span.Length}";
            }

            public static RefMarker Create(TextSpan span)
            {
                return new RefMarker(span);
            }

            public static implicit operator RefMarker(string str)
            {
                // The string is not validated, so a malformed one throws from int.Parse or from
                // the index.
                string[] values = str.Split(',');

                return Create(new TextSpan(int.Parse(values[0]), int.Parse(values[1])));
            }
        }
    }
}
