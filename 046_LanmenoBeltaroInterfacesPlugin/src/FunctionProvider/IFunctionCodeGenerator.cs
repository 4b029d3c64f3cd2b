namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// Writes the code of a function.
    /// </summary>
    public interface IFunctionCodeGenerator
    {
        void GenerateCode(IFunctionBuilder builder);
    }
}
