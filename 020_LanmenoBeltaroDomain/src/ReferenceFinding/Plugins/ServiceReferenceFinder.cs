/*
 * Finds every service in the solution whose component type equals the descriptor's Type. Each one
 * gives a whole-item result with its full qualified path and no property name.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Plugins;

internal class ServiceReferenceFinder : ComponentReferenceFinder<ServiceItemDescriptor>
{
    public ServiceReferenceFinder(ServiceItemDescriptor serviceItemDescriptor, Solution currentSolution) : base(serviceItemDescriptor, currentSolution) { }

    protected override List<ReferenceFindingResult> GetReferenceFindingResults()
    {
        return [.. CurrentSolution.GetDescendantsOfType<Service>().Where(x => x.GetComponentType() == ItemDescriptor.Type).Select(x => new ReferenceFindingResult(x))];
    }
}
