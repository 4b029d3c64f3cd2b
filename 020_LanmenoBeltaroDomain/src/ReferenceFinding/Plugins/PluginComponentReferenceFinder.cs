/*
 * Chooses one concrete finder in the constructor from the descriptor's runtime type: type,
 * function and service descriptors each get their own finder. FindReferences then forwards to that
 * finder and returns its list unchanged.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Plugins;

public class PluginComponentReferenceFinder
{
    private readonly IFinder finder;

    public PluginComponentReferenceFinder(ItemDescriptor itemDescriptor, Solution currentSolution)
    {
        switch (itemDescriptor)
        {
            case TypeItemDescriptor typeItemDescriptor:
                finder = new TypeReferenceFinder(typeItemDescriptor, currentSolution);
                break;
            case FunctionItemDescriptor functionItemDescriptor:
                finder = new FunctionReferenceFinder(functionItemDescriptor, currentSolution);
                break;
            case ServiceItemDescriptor serviceItemDescriptor:
                finder = new ServiceReferenceFinder(serviceItemDescriptor, currentSolution);
                break;
            default:
                // Any other kind of descriptor makes construction fail with ArgumentException. The
                // display name in the message always includes the plugin title.
                throw new ArgumentException($"Find References not supported for {itemDescriptor.GetDisplayName(new ItemDescriptorExtensions.DisplayNameOptions(ItemDescriptorExtensions.IncludePluginTitleOption.Always, false))}");
        }
    }

    public List<ReferenceFindingResult> FindReferences()
    {
        return finder.FindReferences();
    }
}
