/*
 * Turns expression text into an expression object. Text that IsJsonWithExpression accepts becomes
 * a JsonExpression, and any other text goes to CSharpExpression.Create.
 */
using Lanmeno.Beltaro.Domain.Extensions;
using IExpression = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IExpression;
using IExpressionFactory = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IExpressionFactory;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    internal sealed class ExpressionFactory : IExpressionFactory
    {
        private readonly Func<ScopedData> getScopedData;

        public ExpressionFactory(Func<ScopedData> getScopedData)
        {
            this.getScopedData = getScopedData;
        }

        public Interfaces.Plugin.Contexts.IExpression CreateExpression(string expressionText)
        {
            // Scoped data is fetched afresh through the delegate for each expression created.
            return expressionText.IsJsonWithExpression()
                ? (IExpression)new JsonExpression(expressionText, getScopedData())
                : CSharpExpression.Create(expressionText, getScopedData());
        }
    }
}
