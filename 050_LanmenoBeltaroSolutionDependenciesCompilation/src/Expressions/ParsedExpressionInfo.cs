using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions
{
    /// <summary>
    /// A parsed expression: its text with each reference replaced by a "{n}" placeholder (n the
    /// reference's index) and its other braces doubled, and the references.
    /// </summary>
    internal sealed record ParsedExpressionInfo(
        bool IsSyntaxValid,
        bool IsReferencesValid,
        string ParsedExpression,
        IEnumerable<IReferenceExpressionData> References) : IParsedExpressionInfo;
}
