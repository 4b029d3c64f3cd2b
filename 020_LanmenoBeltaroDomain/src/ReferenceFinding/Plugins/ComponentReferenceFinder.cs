/*
 * Base class for the plugin-component finders. It stores the descriptor and the solution given at
 * construction. The public FindReferences returns whatever the subclass's
 * GetReferenceFindingResults builds.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Plugins;

internal abstract class ComponentReferenceFinder<T>: IFinder where T : ItemDescriptor
{
    protected abstract List<ReferenceFindingResult> GetReferenceFindingResults();

    protected ComponentReferenceFinder(T itemDescriptor, Solution currentSolution)
    {
        ItemDescriptor = itemDescriptor;
        CurrentSolution = currentSolution;
    }

    protected T ItemDescriptor { get; }
    protected Solution CurrentSolution { get; }

    public List<ReferenceFindingResult> FindReferences()
    {
        return GetReferenceFindingResults();
    }
}
