using System.Runtime.Serialization;
using AccessType = Lanmeno.Beltaro.Interfaces.Plugin.Types.AccessType;
using ICompilableReference = Lanmeno.Beltaro.Interfaces.Compilation.Expressions.IReferenceExpressionData;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents an element within an expression that references an element in the solution.
    /// </summary>
    public interface IReference : ICompilableReference, ISerializable
    {
        /// <summary>
        /// Gets the ID of the solution element that this reference points to.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the unresolved slice of the solution element that this reference points to.
        /// </summary>
        string UnresolvedSlice { get; }

        /// <summary>
        /// Gets the reference's access type.
        /// </summary>
        AccessType Access { get; }

        /// <summary>
        /// Gets all property references, including the current property and children.
        /// </summary>
        /// <returns>An IEnumerable of the property references.</returns>
        IEnumerable<IReference> GetProperties();

        /// <summary>
        /// Resolves the path that is represented by instances of this reference class.
        /// </summary>
        /// <param name="referenceToResolve">The reference containing the resolved path.</param>
        /// <returns>A new reference to the unresolved part of the path if this reference is not the end of the path, null otherwise.</returns>
        IReference Resolve(IReference referenceToResolve);
    }
}
