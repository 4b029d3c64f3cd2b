namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// Receives the code of a function while it is generated.
    /// </summary>
    public interface IFunctionBuilder
    {
        string ContextParamName { get; }

        string GetParamName(string propertyId);

        void AddCode(string code);
    }
}
