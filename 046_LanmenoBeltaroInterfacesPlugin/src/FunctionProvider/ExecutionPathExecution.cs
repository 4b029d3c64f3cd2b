namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// When the control-flow execution paths of a function run.
    /// </summary>
    public enum ExecutionPathExecution
    {
        Always,

        OnlyIfFunctionIsTerminating
    }
}
