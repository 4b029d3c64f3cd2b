namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// A collection of execution paths.
    /// </summary>
    internal class ExecutionPaths : CodeItemCollection<ExecutionPath>
    {
    }
}
