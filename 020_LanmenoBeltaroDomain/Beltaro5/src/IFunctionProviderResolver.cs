using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Creates the function provider of a stored type name.
    /// </summary>
    public interface IFunctionProviderResolver
    {
        FunctionProvider Create(string typeAssemblyQualifiedName, object[] additionalParameters);
    }
}
