using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions
{
    /// <summary>
    /// Represents a system type function provider.
    /// </summary>
    public interface ITypeFunctionProvider : ISystemFunctionProvider
    {
        /// <summary>
        /// Gets a type reference corresponding to the type that the function converts to/from (e.g. convert to Integer).
        /// </summary>
        ITypeReference TypeReference { get; }
    }
}
