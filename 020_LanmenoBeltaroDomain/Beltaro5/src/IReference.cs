using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A piece of data that an expression can refer to: the settings, a process's input or
    /// output, a function's output, or a property of one of these.
    /// </summary>
    public interface IReference
    {
        /// <summary>
        /// The id of the item that holds the data.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The name an expression uses for the data (e.g. "$.Settings" or "Function1.Name").
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The name of the property this reference is, or null for the data itself.
        /// </summary>
        string PropertyName { get; }

        ITypeReference Type { get; }

        AccessType Access { get; }

        IEnumerable<IReference> GetProperties();
    }
}
