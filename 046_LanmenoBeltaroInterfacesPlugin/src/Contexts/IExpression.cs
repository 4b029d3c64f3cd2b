namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// A value that is an expression to be evaluated at run time rather than a static value.
    /// </summary>
    public interface IExpression
    {
    }
}
