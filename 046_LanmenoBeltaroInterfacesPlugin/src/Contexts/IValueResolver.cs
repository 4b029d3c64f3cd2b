using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// Resolves property values at design time.
    /// </summary>
    public interface IValueResolver
    {
        ITypeReference GetTypeReference(object value);

        bool TryParsePropertyValue(object value, out object resolvedValue);
    }
}
