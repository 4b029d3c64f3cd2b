using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// A function provider that stands for a type.
    /// </summary>
    public interface ITypeProvider : IFunctionProvider
    {
        ITypeReference CreateTypeReference(ITypeReferenceFactory typeReferenceFactory);
    }
}
