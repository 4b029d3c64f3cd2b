using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Async
{
    /// <summary>
    /// A reference to a Beltaro process.
    /// </summary>
    public interface IProcessReference
    {
        /// <summary>
        /// Gets the referenced process's id.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the referenced process's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the process's parameters.
        /// </summary>
        ITypeReference Parameters { get; }

        /// <summary>
        /// Gets the process's result.
        /// </summary>
        ITypeReference Result { get; }

        /// <summary>
        /// Gets whether the process reference is valid.
        /// </summary>
        bool IsValid { get; }
    }
}
