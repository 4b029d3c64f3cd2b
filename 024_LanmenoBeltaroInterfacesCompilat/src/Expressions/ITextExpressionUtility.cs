namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    /// <summary>
    /// Encapsulates utility functions for handling Beltaro text expressions.
    /// </summary>
    public interface ITextExpressionUtility
    {
        /// <summary>
        /// Checks whether the specified text has the form of a text expression.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <returns>true if the text is a text expression, false otherwise.</returns>
        bool IsExpression(string text);

        /// <summary>
        /// Converts a text literal to a text expression.
        /// </summary>
        /// <param name="literal">The text to convert.</param>
        /// <returns>The text converted to an expression.</returns>
        string ToExpression(string literal);

        /// <summary>
        /// Converts a property expression to a literal.
        /// </summary>
        /// <param name="expression">The expression to convert.</param>
        /// <returns>The property expression converted to literal.</returns>
        string ToLiteral(string expression);

        /// <summary>
        /// Checks whether the specified expression is an item reference with a property.
        /// </summary>
        /// <param name="text">The expression to check.</param>
        /// <returns>true if the text is a item reference with a property, false otherwise.</returns>
        bool IsItemReferenceExpression(string text);

        /// <summary>
        /// Strips all leading and trailing whitespace and corrects invalid orthography of an item reference.
        /// </summary>
        /// <param name="itemReferenceExpression">The value of an item reference to normalize.</param>
        /// <returns>A normalized item reference expression without leading and trailing whitespaces.</returns>
        string NormalizeItemReferenceExpression(string itemReferenceExpression);

        /// <summary>
        /// Checks if the given item reference has a property operator at its end and returns it.
        /// </summary>
        /// <param name="itemReferenceExpression">The item reference to check.</param>
        /// <param name="propertyOperator">The property operator if the given item reference has one at its end.</param>
        /// <returns>True if the item reference has a property operator, false otherwise.</returns>
        bool TryGetPropertyOperatorAtEndOfText(string itemReferenceExpression, out string propertyOperator);
    }
}
