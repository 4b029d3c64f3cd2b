/*
 * Builds a compiler-side execution path from a domain one. Create converts each domain function
 * via FunctionManager.Create, which calls back here for that function's own paths, so nested paths
 * recurse until a function has none.
 */
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// An execution path.
    /// </summary>
    internal class ExecutionPath : CodeItem<Domain.ExecutionPath>
    {
        private ExecutionPath(Domain.ExecutionPath domainExecutionPath)
            : base(domainExecutionPath)
        {
            Functions = new Functions();
        }

        public Functions Functions { get; }

        #region Factory methods

        public static ExecutionPath Create(Domain.ExecutionPath domainExecutionPath, Process process)
        {
            var executionPath = new ExecutionPath(domainExecutionPath);

            // The collection is keyed by Id, so two functions sharing an Id make Add throw.
            foreach (var domainFunction in domainExecutionPath.Functions)
            {
                executionPath.Functions.Add(FunctionManager.Create(domainFunction, process));
            }

            return executionPath;
        }

        #endregion
    }
}
