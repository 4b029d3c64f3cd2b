/*
 * Builds a runnable compiled solution from a loaded assembly plus settings and the execution and
 * service context factories it needs. The last delegate maps a plugin-runtime service context to
 * the IServiceContext type that this namespace resolves.
 */
using System;
using System.Reflection;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface ICompiledSolutionFactory
    {
        ICompiledSolution Create(Assembly assembly, ISettings settings, IExecutionContextFactory executionContextFactory,
            IServiceContextFactory serviceContextFactory, Func<Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IServiceContext, IServiceContext> createServiceContext);
    }
}
