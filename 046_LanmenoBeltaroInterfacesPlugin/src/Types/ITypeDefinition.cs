using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// The definition of a type that is made of properties.
    /// </summary>
    public interface ITypeDefinition
    {
        string Id { get; }

        string Name { get; }

        IEnumerable<ITypeProperty> Properties { get; }
    }
}
