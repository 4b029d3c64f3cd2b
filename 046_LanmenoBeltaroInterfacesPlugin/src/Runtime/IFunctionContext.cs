namespace Lanmeno.Beltaro.Interfaces.Plugin.Runtime
{
    /// <summary>
    /// The run context of a function.
    /// </summary>
    public interface IFunctionContext : IRunContext
    {
    }
}
