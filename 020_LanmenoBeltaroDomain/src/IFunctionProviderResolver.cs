using IFunctionProvider = Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider.IFunctionProvider;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Defines a service for resolving function providers.
    /// </summary>
    public interface IFunctionProviderResolver
    {
        /// <summary>
        /// Creates an instance of a function provider.
        /// </summary>
        /// <param name="typeAssemblyQualifiedName">Type full name.</param>
        /// <param name="additionalParameters">Additional parameters.</param>
        /// <returns>Function Provider instance.</returns>
        IFunctionProvider Create(string typeAssemblyQualifiedName, object[] additionalParameters);
    }
}
