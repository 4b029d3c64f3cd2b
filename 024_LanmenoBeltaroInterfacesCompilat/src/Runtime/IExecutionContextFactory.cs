/*
 * Creates an execution context for a process or service run, given its input parameters and a
 * parent context.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface IExecutionContextFactory
    {
        IExecutionContext Create(string processId, string serviceId, object inputParameters, IExecutionContext parentContext);
    }
}
