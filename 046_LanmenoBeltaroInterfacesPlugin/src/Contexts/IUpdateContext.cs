using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// What a provider may use while it updates its data to its latest version.
    /// </summary>
    public interface IUpdateContext
    {
        ITypeReferenceFactory TypeReferenceFactory { get; }

        IExpressionFactory ExpressionFactory { get; }
    }
}
