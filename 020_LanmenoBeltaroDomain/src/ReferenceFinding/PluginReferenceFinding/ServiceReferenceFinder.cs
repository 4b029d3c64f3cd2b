/*
 * Finds the services in a solution whose component type is exactly the descriptor's type, giving
 * one result without a property name per service, through the search hook of
 * ComponentReferenceFinder.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.PluginReferenceFinding
{
    internal class ServiceReferenceFinder : ComponentReferenceFinder<ServiceItemDescriptor>
    {
        public ServiceReferenceFinder(ServiceItemDescriptor serviceItemDescriptor, Solution currentSolution) : base(serviceItemDescriptor, currentSolution)
        {
        }

        protected override List<ReferenceFindingResult> GetReferenceFindingResults()
        {
            return CurrentSolution.GetDescendantsOfType<Service>()
                .Where(x => x.GetComponentType() == ItemDescriptor.Type)
                .Select(x => new ReferenceFindingResult(x, null, true))
                .ToList();
        }
    }
}
