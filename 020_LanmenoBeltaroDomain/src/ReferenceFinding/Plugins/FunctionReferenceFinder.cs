/*
 * Finds every function in the solution whose component type equals the descriptor's Type. Each one
 * gives a whole-item result with its full qualified path and no property name.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Plugins;

internal class FunctionReferenceFinder : ComponentReferenceFinder<FunctionItemDescriptor>
{
    public FunctionReferenceFinder(FunctionItemDescriptor functionItemDescriptor, Solution currentSolution) : base(functionItemDescriptor, currentSolution) { }

    protected override List<ReferenceFindingResult> GetReferenceFindingResults()
    {
        return [.. CurrentSolution.GetDescendantsOfType<Function>().Where(x => x.GetComponentType() == ItemDescriptor.Type).Select(x => new ReferenceFindingResult(x))];
    }
}
