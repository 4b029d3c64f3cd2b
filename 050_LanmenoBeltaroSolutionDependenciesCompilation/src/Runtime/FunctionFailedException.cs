namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime
{
    /// <summary>
    /// Thrown by the generated code when a function fails, carrying the function's full name so
    /// that the process outcome can say which function failed; the inner exception is the error.
    /// </summary>
    public sealed class FunctionFailedException : Exception
    {
        public FunctionFailedException(string functionName, Exception error)
            : base(error.Message, error)
        {
            FunctionName = functionName;
        }

        public string FunctionName { get; }
    }
}
