using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider
{
    /// <summary>
    /// One parameter of a service event.
    /// </summary>
    public interface IEventParameterData
    {
        string Name { get; }

        ITypeReference TypeReference { get; }
    }
}
