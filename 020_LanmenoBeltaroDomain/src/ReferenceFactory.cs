using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Creates the domain's references for the expression parser: placeholders for references
    /// that cannot be resolved, and references to system variables.
    /// </summary>
    public sealed class ReferenceFactory : IReferenceFactory
    {
        public IReferenceExpressionData CreateInvalidReference(string name, string unresolvedSlice)
        {
            return new InvalidReferencePlaceholder(name, unresolvedSlice);
        }

        public IReferenceExpressionData CreateSystemVariableReference(string name)
        {
            return SystemVariableReference.Create(name);
        }
    }
}
