/*
 * Parses the keyword mapper's syntax-friendly expression with Roslyn, collects reference nodes
 * with a ReferenceWalker, and cuts each non-lambda reference out of the text. For each one it
 * records where it was removed, which IReference it resolves to, and its placeholder span. For
 * lambda references the mapped value is written inline instead, and they are not tracked. Execute
 * must run before either getter. GetParsedExpression puts each reference's full name back at its
 * recorded index, while GetSyntaxFriendlyExpression returns the untouched text and the spans.
 * Names that nothing in scope resolves become placeholders whose IsValid is false, which
 * ContainsInvalidReferences reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.CSharp;
using Lanmeno.Beltaro.Common.SDK.System.Functions;
using Lanmeno.Beltaro.Common.SDK.System.Variables;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Expressions.SyntaxWalkers;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Domain.Expressions
{
    /// <summary>
    /// Extracts any references from an expression and returns the resulting expression that can be used for compilation.
    /// </summary>
    class ReferenceExtractor
    {
        private KeywordMapper keywordMapper;
        private ScopedData scopedData;
        private string expressionWithoutReferences;
        /// <summary>
        /// One entry per non-lambda reference, added in ascending source order by
        /// ExtractReferences. Nothing clears this list, so a second Execute appends a second set.
        /// </summary>
        private List<ReferenceItem> referenceItems;

        public ReferenceExtractor(KeywordMapper keywordMapper, ScopedData scopedData)
        {
            if (keywordMapper == null)
                throw new ArgumentNullException("keywordMapper");
            if (scopedData == null)
                throw new ArgumentNullException("scopedData");

            this.keywordMapper = keywordMapper;
            this.scopedData = scopedData;

            referenceItems = new List<ReferenceItem>();
        }

        public bool ContainsInvalidReferences
        {
            get
            {
                // Any reference failing IsValid, such as an InvalidReferencePlaceholder, makes
                // this true; before Execute the list is empty, so it is false.
                return referenceItems.Any(r => !r.Reference.IsValid);
            }
        }

        public void Execute()
        {
            // Extract references from the original expression into the ReferenceItem object
            string expression = keywordMapper.SyntaxFriendlyExpression;
            var walker = new ReferenceWalker();
            walker.Visit(SyntaxFactory.ParseExpression(expression));
            List<ReferenceData> referencesData = walker.GetReferences();
            ExtractReferences(expression, referencesData);
        }

        public string GetParsedExpression(out string formattedExpression, out IList<IReference> references)
        {
            formattedExpression = expressionWithoutReferences;

            int index = 0;
            // Indexes refer to expressionWithoutReferences, so placeholders are inserted from the
            // highest index down and lower indexes are not shifted. The counter therefore gives
            // {0} to the last reference, and the references list is sorted the same way so
            // references[k] fills {k}. Example: with text " + " and references at 0 and 3, the one
            // at 3 gets {0} and the one at 0 gets {1}, giving "{1} + {0}", which is then formatted
            // with the [second, first] full names.
            foreach (var referenceItem in referenceItems.OrderByDescending(ri => ri.Index))
            {
                formattedExpression = formattedExpression.Insert(referenceItem.Index, string.Format("{{{0}}}", index++));
            }

            formattedExpression = formattedExpression.ToExpression();

            references = referenceItems.OrderByDescending(ri => ri.Index).Select(ri => ri.Reference).ToList();
            return string.Format(formattedExpression, references.Select(r => r.GetFullName()).ToArray());
        }

        public void GetSyntaxFriendlyExpression(out string expression, out IList<TextSpan> referencePlaceholders)
        {
            expression = keywordMapper.SyntaxFriendlyExpression;
            // The spans come in ascending index order, which is also source order because
            // ExtractReferences visits references by span start.
            referencePlaceholders = referenceItems.OrderBy(ri => ri.Index).Select(ri => ri.Placeholder).ToList();
        }

        private void ExtractReferences(string expression, List<ReferenceData> referencesData)
        {
            // No references - nothing to do
            expressionWithoutReferences = expression;
            if (!referencesData.Any())
                return;

            var syntaxFriendlyParsedExpressionBuilder = new StringBuilder();
            int index = 0;
            // index marks where the next copy starts in the source. A non-lambda reference is
            // recorded at the builder's current length, which is its position in the
            // reference-free text, and its text is skipped by the mapper's replacement length. For
            // a lambda, the mapped value is appended and its whole span is skipped.
            foreach (var referenceData in referencesData.OrderBy(rd => rd.Span.Start))
            {
                syntaxFriendlyParsedExpressionBuilder.Append(expression.Substring(index, referenceData.Span.Start - index));
                var referenceValue = keywordMapper.GetReferenceValue(referenceData);
                if (referenceData.IsLambda)
                {
                    syntaxFriendlyParsedExpressionBuilder.Append(referenceValue);
                    index = referenceData.Span.Start + referenceData.Span.Length;
                }
                else
                {
                    IReference reference = GetReference(referenceValue);

                    referenceItems.Add(new ReferenceItem
                    {
                        Index = syntaxFriendlyParsedExpressionBuilder.Length,
                        Reference = reference,
                        Placeholder = keywordMapper.GetReferencePlaceholderLocation(referenceData, reference)
                    });
                    index = referenceData.Span.Start + keywordMapper.GetReplacementLength(referenceData, reference);
                }
            }
            syntaxFriendlyParsedExpressionBuilder.Append(expression.Substring(index));
            expressionWithoutReferences = syntaxFriendlyParsedExpressionBuilder.ToString();
        }

        private IReference GetReference(string referenceValue)
        {
            // System variables are checked first. A value matches one if it equals the variable's
            // qualified name, or starts with that name plus a dot, ignoring case. Otherwise the
            // scoped data resolves a leading part, and a value it cannot resolve becomes an
            // invalid placeholder named by its first dot segment.
            var sysVar = scopedData.SysVariables.FirstOrDefault(v =>
                v.QualifiedName.Equals(referenceValue, StringComparison.InvariantCultureIgnoreCase) ||
                referenceValue.StartsWith(v.QualifiedName + ".", StringComparison.InvariantCultureIgnoreCase));
            if (sysVar != null)
            {
                return SystemVariableReference.Create(sysVar);
            }

            IReference partialReference;
            string remainder;
            IReference reference;
            if (!scopedData.GetPartialReference(referenceValue, out partialReference, out remainder))
            {
                reference = new InvalidReferencePlaceholder(referenceValue.Split('.').First());
            }
            else if (!string.IsNullOrEmpty(remainder))
            {
                // Check each level in the remainder for whether it is a system function
                string[] remainderParts = remainder.Split('.');
                // Every remainder segment must equal a system function's method name, compared
                // case-sensitively. The first segment that does not marks the error. Example:
                // partial reference Order with remainder F.G.H, where F is a function name and G
                // is not, yields an invalid placeholder named Order.F.G.
                string badPart = remainderParts.FirstOrDefault(p => !FunctionBase.AllSystemFunctions.Any(f => f.Method == p));

                // If we didn't find a system function in the remainder change the error span to point to the invalid part
                reference = badPart == null ?
                    partialReference : 
                    new InvalidReferencePlaceholder(string.Format("{0}.{1}", partialReference.GetFullName(), string.Join(".", remainderParts.TakeWhile(p => p != badPart).Concat(Enumerable.Repeat(badPart, 1)))));
            }
            else
            {
                reference = partialReference;
            }
            return reference;
        }

        /// <summary>
        /// Index is a position in expressionWithoutReferences; Placeholder is the span the mapper
        /// reports in the syntax-friendly text.
        /// </summary>
        private class ReferenceItem
        {
            public int Index { get; set; }
            public IReference Reference { get; set; }
            public TextSpan Placeholder { get; set; }
        }

        /// <summary>
        /// Stands in for an unresolved name. It reports IsValid false and returns null or false
        /// from every lookup, and GetFullName returns the name so it still appears in the parsed
        /// expression.
        /// </summary>
        [Serializable]
        private class InvalidReferencePlaceholder : IReference
        {
            public InvalidReferencePlaceholder(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public string Id
            {
                get { return null; }
            }

            public string PropertyName
            {
                get { return null; }
            }

            public string PropertyId
            {
                get { return null; }
            }

            public AccessType Access
            {
                get { return AccessType.ReadWrite; }
            }

            public ITypeReference Type
            {
                get { return null; }
            }

            public bool IsValid
            {
                get { return false; }
            }

            public IEnumerable<IReference> GetProperties()
            {
                return null;
            }

            public IReference GetProperty(string name)
            {
                return null;
            }

            public bool GetPartialProperty(string name, out IReference reference, out string remainder)
            {
                reference = null;
                remainder = null;
                return false;
            }

            public IReference GetPropertyById(string id)
            {
                return null;
            }

            public string GetFullName()
            {
                return Name;
            }
        }
    }
}
