namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// Lets the user edit an expression.
    /// </summary>
    public interface IExpressionEditor
    {
        bool EditExpression(object originalValue, out IExpression modifiedValue);
    }
}
