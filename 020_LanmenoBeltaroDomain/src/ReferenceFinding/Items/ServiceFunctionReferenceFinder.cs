/*
 * Reports each function in the solution with a property referencing this service function, adding
 * one result per matching property with a null property name.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Items
{
    internal sealed class ServiceFunctionReferenceFinder : Finder<ServiceFunction>
    {
        public ServiceFunctionReferenceFinder(ServiceFunction item) : base(item) { }

        protected override void FindReferences(List<ReferenceFindingResult> results)
        {
            foreach (var function in Item.GetSolution().GetDescendantsOfType<Function>())
            {
                foreach (var property in function.Data.Properties)
                {
                    // Both Ids must match, so a reference to the same function Id under a
                    // different service is not counted.
                    if (property.Value is IServiceFunctionReference serviceFunctionReference &&
                        serviceFunctionReference.ServiceId == Item.Parent.Id &&
                        serviceFunctionReference.ServiceFunctionId == Item.Id)
                    {
                        results.Add(new(function, null, true));
                    }
                }
            }
        }
    }
}
