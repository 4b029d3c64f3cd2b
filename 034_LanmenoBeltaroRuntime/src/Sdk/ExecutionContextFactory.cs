/*
 * Builds execution contexts; a parent of any other IExecutionContext type becomes null through the
 * as-cast, which starts a new chain.
 */
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    public sealed class ExecutionContextFactory : IExecutionContextFactory
    {
        public IExecutionContext Create(string processId, string serviceId, object inputParameters, IExecutionContext parentContext)
        {
            return new ExecutionContext(processId, serviceId, inputParameters, parentContext as ExecutionContext);
        }
    }
}
