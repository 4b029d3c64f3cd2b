/*
 * Describes a parse outcome: syntax validity and reference validity are reported separately,
 * alongside the parsed text and the references found.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IParsedExpressionInfo
    {
        bool IsSyntaxValid { get; }

        bool IsReferencesValid { get; }

        string ParsedExpression { get; }

        IEnumerable<IReferenceExpressionData> References { get; }
    }
}
