using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider
{
    /// <summary>
    /// One parameter of a service function.
    /// </summary>
    public interface IServiceFunctionParameterData
    {
        string Id { get; }

        string Name { get; }

        ITypeReference TypeReference { get; }
    }
}
