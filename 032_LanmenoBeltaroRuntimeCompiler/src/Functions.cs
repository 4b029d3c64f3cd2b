namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// A collection of functions.
    /// </summary>
    internal class Functions : CodeItemCollection<Function>
    {
    }
}
