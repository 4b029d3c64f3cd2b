/*
 * Resolves one reference string against the references in scope into reference expression data.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IReferenceParser
    {
        IReferenceExpressionData GetReference(string reference, IReadOnlyList<IReferenceExpressionData> referencesInScope);
    }
}
