using IServiceProvider = Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Defines a service for resolving service providers.
    /// </summary>
    public interface IServiceProviderResolver
    {
        /// <summary>
        /// Creates an instance of a service provider.
        /// </summary>
        /// <param name="typeAssemblyQualifiedName">Type assembly qualified name.</param>
        /// <param name="additionalParameters">Additional parameters.</param>
        /// <returns>Service Provider instance.</returns>
        IServiceProvider Create(string typeAssemblyQualifiedName, object[] additionalParameters);
    }
}
