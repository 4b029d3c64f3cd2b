using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.Domain.Expressions.SyntaxWalkers
{
    /// <summary>
    /// Walks Expression code to find references/assignments
    /// </summary>
    internal class ReferenceWalker : CSharpSyntaxWalker
    {
        // Contains possible references that needs to be filtered (such as string concatenation, arithmetic expressions, etc.)
        private List<ReferenceData> possibleReferences = new List<ReferenceData>();
        // Contains possible method names, needed for allowing us to filter them out
        private List<ReferenceData> methodNameReferences = new List<ReferenceData>();
        // Contains possible string literals, needed for allowing us to filter them out
        private List<ReferenceData> stringLiteralReferences = new List<ReferenceData>();
        // Contains possible element accesses, needed for allowing us to filter out outer references
        private List<ReferenceData> elementAccessReferences = new List<ReferenceData>();
        // Contains possible parenthesized expressions
        private List<ReferenceData> parenthesizedReferences = new List<ReferenceData>();
        // Contains possible lambda references, needed for flagging these references
        private List<LambdaReferenceData> lambdaReferences = new List<LambdaReferenceData>();

        /// <summary>
        /// Gets all the references found in the expression code
        /// </summary>
        public List<ReferenceData> GetReferences()
        {
            // Filters run in order: empty spans go first, then duplicates by span and text, then
            // any candidate whose span encloses a parenthesized expression, a method name or a
            // string literal.
            var references = possibleReferences          // all possible references
                .Where(r => r.Span.Length > 0)           // must be something
                .Distinct(new ReferenceDataComparer())        // ignore duplicates
                .Where(rd => !parenthesizedReferences.Any(pr => rd.Span.Contains(pr.Span)))  // can't be parenthesized
                .Where(rd => !methodNameReferences.Any(mn => rd.Span.Contains(mn.Span)))     // can't be method names
                .Where(rd => !stringLiteralReferences.Any(sl => rd.Span.Contains(sl.Span)));  // can't be string literals

            // Find and remove outer references of element accesses
            // e.g. References Root.data.countries and Root.data.countries[1], we want to remove Root.data.countries as this is outmost reference
            if (elementAccessReferences.Any())
            {
                // Several element accesses can start at one position, as in a.b[1][2]; per start
                // position only the shortest target span is kept, which is the outermost
                // collection path.
                var shortestMatches = elementAccessReferences
                    .GroupBy(elementAccessReference => elementAccessReference.Span.Start)
                    .Select(referenceGroup => new
                    {
                        referenceGroup,
                        shortest = referenceGroup.Min(s => s.Span.Length)
                    })
                    .Select(x => x.referenceGroup.Where(rg => rg.Span.Length == x.shortest).First())
                    .ToList();

                references = references
                    .Where(rd =>
                    {
                        var shortestMatch = shortestMatches.FirstOrDefault(s => s.Span.Start == rd.Span.Start);
                        if (shortestMatch == null)
                        {
                            return true;
                        }

                        // A reference starting at that position is kept only if it is no longer
                        // than the shortest target, so a[1] (length 4) is dropped when a (length
                        // 1) is the target.
                        return rd.Span.Length <= shortestMatch.Span.Length;
                    });
            }

            // Except with this comparer drops any reference that strictly contains another. The
            // zero hash code puts every item in one bucket, so each pair is compared.
            references = references.Except(references, new ReferenceDataContainsSpanComparer());

            // Flagging runs on the lazy query; the final ToList builds a second pass over the same
            // ReferenceData objects, so the flags set here carry over.
            FlagLambdaReferences(references);

            return references.ToList();
        }

        #region Visitors

        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            // The base call first, so inner nodes are recorded before their outer member access.
            base.VisitMemberAccessExpression(node);
            possibleReferences.Add(new ReferenceData(node));
        }

        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            base.VisitIdentifierName(node);
            // An identifier under a member access is left out; the member access as a whole is
            // recorded instead.
            if (!(node.Parent is MemberAccessExpressionSyntax))
            {
                possibleReferences.Add(new ReferenceData(node));
            }
        }

        public override void VisitLiteralExpression(LiteralExpressionSyntax node)
        {
            base.VisitLiteralExpression(node);
            switch (node.Kind())
            {
                case SyntaxKind.StringLiteralExpression:
                    stringLiteralReferences.Add(new ReferenceData(node));
                    break;
                // Null literals count as candidate references; other literals such as numbers are
                // ignored.
                case SyntaxKind.NullLiteralExpression:
                    possibleReferences.Add(new ReferenceData(node));
                    break;
            }
        }

        public override void VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            base.VisitInvocationExpression(node);
            // For a.b.M() the receiver a.b is a candidate and M is a method name; the member
            // access a.b.M is later filtered because it contains M.
            if (node.Expression is MemberAccessExpressionSyntax member)
            {
                possibleReferences.Add(new ReferenceData(member.Expression));
                methodNameReferences.Add(new ReferenceData(member.Name));
            }
        }

        public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
        {
            base.VisitElementAccessExpression(node);
            elementAccessReferences.Add(new ReferenceData(node.Expression));
        }

        public override void VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
        {
            base.VisitSimpleLambdaExpression(node);
            lambdaReferences.Add(new LambdaReferenceData(node));
        }

        public override void VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
        {
            base.VisitParenthesizedLambdaExpression(node);
            lambdaReferences.Add(new LambdaReferenceData(node));
        }

        public override void VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
        {
            base.VisitParenthesizedExpression(node);
            parenthesizedReferences.Add(new ReferenceData(node));
        }

        #endregion

        private void FlagLambdaReferences(IEnumerable<ReferenceData> results)
        {
            using (var enumerator = results.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var result = enumerator.Current;
                    // A reference is flagged when it lies inside a lambda and its text starts with
                    // one of that lambda's parameter names. This is a text prefix test, so x also
                    // matches xy.
                    if (lambdaReferences.Any(lr => lr.Span.Contains(result.Span) &&
                        lr.ParameterNames.Any(pn => result.Value.StartsWith(pn))))
                    {
                        result.IsLambda = true;
                    }
                }
            }
        }

        // Contains possible lambda references, needed for allowing us to flag these references at the end
        private class LambdaReferenceData : ReferenceData
        {
            public LambdaReferenceData(SimpleLambdaExpressionSyntax node) : base(node)
            {
                // The parameter text is used as it stands; for a typed parameter this includes the
                // type.
                ParameterNames = new[] { node.Parameter.ToString() };
            }

            public LambdaReferenceData(ParenthesizedLambdaExpressionSyntax node) : base(node)
            {
                ParameterNames = node.ParameterList.Parameters.Select(p => p.ToString()).ToArray();
            }

            public string[] ParameterNames { get; private set; }
        }

        // Default equality comparer is reference, we want a value comparison of the spans and values
        private class ReferenceDataComparer : IEqualityComparer<ReferenceData>
        {
            public bool Equals(ReferenceData x, ReferenceData y)
            {
                // Equal only when both span and text match; the hash uses only the text, so items
                // with equal text but different spans share a bucket.
                return x.Span == y.Span && x.Value == y.Value;
            }

            public int GetHashCode(ReferenceData obj)
            {
                return obj.Value.GetHashCode();
            }
        }

        // A comparer that indicates true if left contains right
        private class ReferenceDataContainsSpanComparer : IEqualityComparer<ReferenceData>
        {
            public bool Equals(ReferenceData left, ReferenceData right)
            {
                // Equal spans never count as containing, so a reference never removes itself.
                if (left.Span != right.Span)
                    return left.Span.Contains(right.Span);

                return false;
            }

            public int GetHashCode(ReferenceData obj)
            {
                return 0;
            }
        }
    }
}
