namespace Lanmeno.Beltaro.Domain.Extensions
{
    using Lanmeno.Beltaro.AssemblyResolution;
    using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

    /// <summary>
    /// Extension methods to help with expression text.
    /// </summary>
    public static class TextExpressionExtensions
    {
        /// <summary>
        /// This is resolved once, when the type is first initialized. If resolution fails, every
        /// member of this class becomes unusable with a TypeInitializationException.
        /// </summary>
        private static readonly ITextExpressionUtility textUtility = Resolver.Get<ITextExpressionUtility>();

        /// <summary>
        /// Tells whether the given text is an expression.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns><c>true</c> if the text is an expression; <c>false</c> if it's a literal.</returns>
        public static bool IsExpression(this string text)
        {
            return textUtility.IsExpression(text);
        }

        /// <summary>
        /// Converts the given literal to an expression.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <returns>The converted expression.</returns>
        public static string ToExpression(this string literal)
        {
            return textUtility.ToExpression(literal);
        }

        /// <summary>
        /// Converts the given expression to a literal.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The converted literal.</returns>
        public static string ToLiteral(this string expression)
        {
            return textUtility.ToLiteral(expression);
        }

        /// <summary>
        /// Tells whether the given text is an Item reference expression.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns><c>true</c> if the text is an Item reference expression; otherwise <c>false</c>.</returns>
        public static bool IsItemReferenceExpression(this string text)
        {
            return textUtility.IsItemReferenceExpression(text);
        }

        /// <summary>
        /// Normalizes the provided Item reference expression to the format &lt;microflow ID&gt;:&lt;Item name&gt;[.&lt;Item property&gt;]...
        /// This format is used in properties containing serialized Item references.
        /// </summary>
        /// <param name="itemReferenceExpression">The expression to normalize.</param>
        /// <returns>The normalized Item reference expression.</returns>
        public static string NormalizeItemReferenceExpression(this string itemReferenceExpression)
        {
            return textUtility.NormalizeItemReferenceExpression(itemReferenceExpression);
        }

        /// <summary>
        /// Checks if text ends with a property operator and returns it if found.
        /// </summary>
        /// <param name="itemReferenceExpression">An end-point (Item or Item property) reference expression</param>
        /// <param name="propertyOperator">The property operator at the end of text if found</param>
        /// <returns>Boolean flag if found</returns>
        public static bool TryGetPropertyOperatorAtEndOfText(this string itemReferenceExpression, out string propertyOperator)
        {
            return textUtility.TryGetPropertyOperatorAtEndOfText(itemReferenceExpression, out propertyOperator);
        }

        /// <summary>
        /// Checks if the input value contains a valid JSON with expression
        /// </summary>
        /// <param name="val">Text</param>
        public static bool IsJsonWithExpression(this string val) => JsonExpression.IsJsonWithExpression(val);
    }
}
