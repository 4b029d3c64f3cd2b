namespace Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions
{
    /// <summary>
    /// Marks the try/catch function, which the compiler treats apart from the other functions.
    /// </summary>
    public interface ITryCatchFunction
    {
    }
}
