using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// The custom types of the solution.
    /// </summary>
    public interface ICustomTypeRegistry
    {
        IEnumerable<ITypeReference> CustomTypes { get; }
    }
}
