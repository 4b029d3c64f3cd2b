/*
 * Reports each function in the solution that has a property holding a process reference with the
 * process's Id. Results are added per matching property with a null property name, so a function
 * referencing the process twice appears twice.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Items
{
    internal sealed class ProcessReferenceFinder : Finder<Process>
    {
        public ProcessReferenceFinder(Process item) : base(item) { }

        protected override void FindReferences(List<ReferenceFindingResult> results)
        {
            foreach (var function in Item.GetSolution().GetDescendantsOfType<Function>())
            {
                foreach (var property in function.Data.Properties)
                {
                    if (property.Value is IProcessReference processReference && processReference.Id == Item.Id)
                    {
                        results.Add(new(function, null, true));
                    }
                }
            }
        }
    }
}
