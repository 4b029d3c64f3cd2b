/*
 * Finds uses of a plugin type descriptor by passing every solution item and the descriptor's type
 * reference id to the shared ReferenceFindingUtilities search.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.PluginReferenceFinding
{
    internal class TypeReferenceFinder : ComponentReferenceFinder<TypeItemDescriptor>
    {
        public TypeReferenceFinder(TypeItemDescriptor typeItemDescriptor, Solution currentSolution) : base(typeItemDescriptor, currentSolution)
        {
        }

        protected override List<ReferenceFindingResult> GetReferenceFindingResults()
        {
            return ReferenceFindingUtilities.FindTypeReferences(CurrentSolution.GetDescendants(), ItemDescriptor.TypeReference.Id);
        }
    }
}
