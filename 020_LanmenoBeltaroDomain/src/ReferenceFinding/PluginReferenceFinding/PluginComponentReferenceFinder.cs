/*
 * Chooses a reference finder from the runtime kind of a plugin item descriptor (type, function or
 * service) and forwards FindReferences to it.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain.Extensions;
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.PluginReferenceFinding
{
    public class PluginComponentReferenceFinder
    {
        readonly IFinder finder;

        public PluginComponentReferenceFinder(ItemDescriptor itemDescriptor, Solution currentSolution)
        {
            // The finder is fixed here. Any other descriptor kind throws ArgumentException, naming
            // the item with its plugin title, so an object that was built successfully always has
            // a finder.
            switch (itemDescriptor)
            {
                case TypeItemDescriptor t:
                    finder = new TypeReferenceFinder(t, currentSolution);
                    break;
                case FunctionItemDescriptor f:
                    finder = new FunctionReferenceFinder(f, currentSolution);
                    break;
                case ServiceItemDescriptor s:
                    finder = new ServiceReferenceFinder(s, currentSolution);
                    break;
                default:
                    throw new ArgumentException("Find References not supported for " + itemDescriptor.GetDisplayName(new ItemDescriptorExtensions.DisplayNameOptions(ItemDescriptorExtensions.IncludePluginTitleOption.Always)));
            }
        }

        public List<ReferenceFindingResult> FindReferences()
        {
            return finder.FindReferences();
        }
    }
}
