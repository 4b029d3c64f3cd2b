using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Domain.TypePropertyHelpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents an expression used as the value of a property: C# code, or JSON or XML with
    /// C# expressions in it.
    /// </summary>
    public interface IExpression : Plugin.Common.IExpression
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
        /// Gets the C# code of the expression, with each reference replaced by the code that
        /// reads it (one entry of <paramref name="resolvedReferences"/> per reference, in order).
        /// </summary>
        string GetCompiledExpression(string[] resolvedReferences, Func<ScopedData> getScopedData);

        /// <summary>
        /// Returns the expression with a reference replaced by another.
        /// </summary>
        IExpression UpdateReference(IReference @new, IReference old);

        /// <summary>
        /// Retrieves the runtime values of the references held by the expression.
        /// </summary>
        Task RefreshRuntimeValues(ScopedData scopedData);

        /// <summary>
        /// Creates a parser for the references to properties of the given type in the expression.
        /// </summary>
        ITypePropertyReferenceParser GetTypePropertyReferenceParser(ITypeReference typeReference);
    }
}
