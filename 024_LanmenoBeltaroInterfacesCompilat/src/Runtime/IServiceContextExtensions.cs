using System.Linq.Expressions;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    /// <summary>
    /// Provides extension methods for <see cref="IServiceContext"/>s.
    /// </summary>
    public static class IServiceContextExtensions
    {
        /// <summary>
        /// Gets a process context that provides access to other processes when a compiled solution is running services.
        /// </summary>
        /// <returns>An object implementing <see cref="IProcessContext"/>.</returns>
        public static IProcessContext GetProcessContext(this IServiceContext serviceContext)
        {
            // Passes null to the factory; each call asks the factory again, so two calls are not
            // shown to return the same context.
            return serviceContext.ProcessContextFactory.Create(null);
        }
    }
}
