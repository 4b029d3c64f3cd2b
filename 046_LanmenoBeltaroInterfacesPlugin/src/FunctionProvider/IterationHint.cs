namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// How often an execution path runs each time its function runs.
    /// </summary>
    public enum IterationHint
    {
        Unset,

        Line,

        Iterate,

        IterateGrouped
    }
}
