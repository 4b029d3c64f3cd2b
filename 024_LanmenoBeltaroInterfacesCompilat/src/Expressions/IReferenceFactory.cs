/*
 * Creates the two special reference kinds: invalid references that keep their unresolved slice,
 * and system variable references by name.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IReferenceFactory
    {
        IReferenceExpressionData CreateInvalidReference(string name, string unresolvedSlice);

        IReferenceExpressionData CreateSystemVariableReference(string name);
    }
}
