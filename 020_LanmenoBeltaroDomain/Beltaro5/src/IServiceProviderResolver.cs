using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Creates the service provider of a stored type name.
    /// </summary>
    public interface IServiceProviderResolver
    {
        ServiceProvider Create(string typeAssemblyQualifiedName, object[] additionalParameters);
    }
}
