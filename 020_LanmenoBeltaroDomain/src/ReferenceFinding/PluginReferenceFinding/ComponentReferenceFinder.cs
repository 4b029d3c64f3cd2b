/*
 * Finds the functions in a solution whose component type equals the type of a function descriptor.
 * The generic base stores the descriptor and the solution and routes FindReferences to the
 * subclass's GetReferenceFindingResults; FunctionReferenceFinder here, and the service and type
 * finders in this namespace, each supply that search.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.PluginReferenceFinding
{
    internal abstract class ComponentReferenceFinder<T> : IFinder where T : ItemDescriptor
    {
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

        protected abstract List<ReferenceFindingResult> GetReferenceFindingResults();
    }

    internal class FunctionReferenceFinder : ComponentReferenceFinder<FunctionItemDescriptor>
    {
        public FunctionReferenceFinder(FunctionItemDescriptor functionItemDescriptor, Solution currentSolution) : base(functionItemDescriptor, currentSolution)
        {
        }

        protected override List<ReferenceFindingResult> GetReferenceFindingResults()
        {
            // Matches by exact type equality, so a function whose component type only derives from
            // the descriptor's type is not reported; each match yields one result with no property
            // name.
            return CurrentSolution.GetDescendantsOfType<Function>()
                .Where(x => x.GetComponentType() == ItemDescriptor.Type)
                .Select(x => new ReferenceFindingResult(x, null, true))
                .ToList();
        }
    }
}
