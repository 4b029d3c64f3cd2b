using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions
{
    /// <summary>
    /// An expression is stored as its text behind "=", e.g. "=$.Parameters.Name"; an item
    /// reference expression is a chain of names joined by "." or "?.", e.g. "$.Parameters?.Name".
    /// </summary>
    public sealed class TextExpressionUtility : ITextExpressionUtility
    {
        private const string ExpressionPrefix = "=";
        private static readonly Regex itemReferenceRegex = new(@"^\s*" + ExpressionParser.ReferencePattern + @"\s*$");

        public bool IsExpression(string text) =>
            !string.IsNullOrWhiteSpace(text) && text.StartsWith(ExpressionPrefix, StringComparison.Ordinal);

        public string ToExpression(string literal) => ExpressionPrefix + literal;

        public string ToLiteral(string expression) =>
            IsExpression(expression) ? expression.Substring(ExpressionPrefix.Length) : expression;

        public bool IsItemReferenceExpression(string text) => text != null && itemReferenceRegex.IsMatch(text);

        /// <summary>
        /// Gives the full name the reference stands for: no white space, and "?." read as ".".
        /// </summary>
        public string NormalizeItemReferenceExpression(string itemReferenceExpression) =>
            Regex.Replace(itemReferenceExpression, @"\s+", string.Empty).Replace("?.", ".");

        public bool TryGetPropertyOperatorAtEndOfText(string itemReferenceExpression, out string propertyOperator)
        {
            var text = itemReferenceExpression.TrimEnd();
            propertyOperator = text.EndsWith("?.", StringComparison.Ordinal) ? "?." : text.EndsWith('.') ? "." : null;
            return propertyOperator != null;
        }
    }
}
