using System.Reflection;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using IPluginServiceContext = Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IServiceContext;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation
{
    /// <summary>
    /// Creates the compiled solution of an assembly that <see cref="Compiler"/> built and the
    /// caller loaded.
    /// </summary>
    public sealed class CompiledSolutionFactory : ICompiledSolutionFactory
    {
        public ICompiledSolution Create(Assembly assembly, ISettings settings, IExecutionContextFactory executionContextFactory,
            IServiceContextFactory serviceContextFactory, Func<IPluginServiceContext, IServiceContext> createServiceContext) =>
            new CompiledSolution(assembly, settings, executionContextFactory, serviceContextFactory, createServiceContext);
    }
}
