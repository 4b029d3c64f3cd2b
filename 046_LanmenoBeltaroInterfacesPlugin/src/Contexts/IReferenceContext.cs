using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// What a provider may use while it responds to changed references.
    /// </summary>
    public interface IReferenceContext
    {
        INameUtility NameUtility { get; }

        ITypeReferenceFactory TypeReferenceFactory { get; }

        ICustomTypeRegistry CustomTypeRegistry { get; }

        IValueResolver ValueResolver { get; }
    }
}
