using System.Threading.Tasks;
using Lanmeno.Beltaro.Domain.TypePropertyHelpers;
using ITypeReference = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents an expression used in multiple parts of Beltaro.
    /// </summary>
    public interface IExpression : Interfaces.Plugin.Contexts.IExpression
    {
        /// <summary>
        /// Gets the expression as written, with its references in full.
        /// </summary>
        string GetExpression();

        /// <summary>
        /// Gets whether the expression contains one or more references to elements in the solution.
        /// </summary>
        bool HasReferences { get; }

        /// <summary>
        /// Gets the references held by the expression.
        /// </summary>
        IEnumerable<IReference> References { get; }

        /// <summary>
        /// Instructs the expression to update a reference.
        /// </summary>
        /// <param name="new">The new reference value.</param>
        /// <param name="old">The old reference value.</param>
        /// <returns>The original expression updated with the new reference.</returns>
        IExpression UpdateReference(IReference @new, IReference old);

        /// <summary>
        /// Asynchrously retrieves and caches the runtime values of all references held by the expression.
        /// </summary>
        /// <param name="scopedData">The scoped data descended from the design time value, used to look up property descriptions.</param>
        /// <exception cref="ExpressionEvaluationException">Value of a reference used by the expression could not be retrieved.</exception>
        Task RefreshRuntimeValues(ScopedData scopedData);

        /// <summary>
        /// Creates and returns a parser instance for parsing and updating references for the provided type.
        /// </summary>
        /// <param name="typeReference">The type reference to get the parser for.</param>
        /// <returns>The parser.</returns>
        ITypePropertyReferenceParser GetTypePropertyReferenceParser(ITypeReference typeReference);
    }
}
