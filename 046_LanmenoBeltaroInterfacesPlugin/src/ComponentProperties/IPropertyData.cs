using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties
{
    /// <summary>
    /// The persisted state of one property.
    /// </summary>
    public interface IPropertyData
    {
        string Id { get; }

        ITypeReference TypeReference { get; }

        ValueUseOption ValueUsage { get; }

        object Value { get; }
    }
}
