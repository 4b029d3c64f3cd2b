namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// The result of a function whose next step is chosen at run time.
    /// </summary>
    public interface INextResult
    {
    }
}
