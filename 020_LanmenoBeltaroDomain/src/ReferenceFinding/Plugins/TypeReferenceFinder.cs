/*
 * Finds uses of one plugin type by passing all solution descendants and the descriptor's type
 * reference id to the shared type-reference search.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Plugins;

internal class TypeReferenceFinder : ComponentReferenceFinder<TypeItemDescriptor>
{
    public TypeReferenceFinder(TypeItemDescriptor typeItemDescriptor, Solution currentSolution) : base(typeItemDescriptor, currentSolution) { }

    protected override List<ReferenceFindingResult> GetReferenceFindingResults()
    {
        return ReferenceFindingUtilities.FindTypeReferences(CurrentSolution.GetDescendants(), ItemDescriptor.TypeReference.Id);
    }
}
