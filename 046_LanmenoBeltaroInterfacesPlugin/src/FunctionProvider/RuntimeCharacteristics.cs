namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// How a function behaves at run time. A terminating function ends its process, so nothing after it runs. Compares
    /// by value; a function that says nothing else has <see cref="Default"/>.
    /// </summary>
    public sealed record RuntimeCharacteristics(bool IsTerminating = false, ExecutionPathExecution ExecutionPathExecution = ExecutionPathExecution.Always)
    {
        public static RuntimeCharacteristics Default { get; } = new();
    }
}
