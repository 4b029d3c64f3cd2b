using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime
{
    /// <summary>
    /// What the generated code of a running process runs with: the solution's setting values and
    /// the call of another process of the solution, which runs in a process context under the
    /// caller's and hands back its result (a failure of the called process fails the caller).
    /// </summary>
    public sealed class ProcessRunner
    {
        private readonly Func<string, object, IProcessContext, object> runProcess;

        internal ProcessRunner(object settings, Func<string, object, IProcessContext, object> runProcess)
        {
            Settings = settings;
            this.runProcess = runProcess;
        }

        public object Settings { get; }

        public object RunProcess(string processId, object parameters, IProcessContext parentContext) =>
            runProcess(processId, parameters, parentContext);
    }
}
