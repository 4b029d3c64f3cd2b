namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// Creates expressions from their text.
    /// </summary>
    public interface IExpressionFactory
    {
        IExpression CreateExpression(string expressionText);
    }
}
