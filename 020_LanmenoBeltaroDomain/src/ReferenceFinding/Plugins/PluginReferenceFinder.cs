/*
 * Gathers the places where a whole plugin is used in the solution. These are functions and
 * services whose component type matches one of the plugin's function or service descriptors, plus
 * references to each type the plugin declares. All of these are merged and reduced to one result
 * per path.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Interfaces.Plugin;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Plugins;

public class PluginReferenceFinder
{
    public PluginReferenceFinder(PluginDescriptor pluginDescriptor, Solution currentSolution)
    {
        PluginDescriptor = pluginDescriptor;
        Solution = currentSolution;
    }

    PluginDescriptor PluginDescriptor { get; }

    Solution Solution { get; }

    public List<ReferenceFindingResult> FindReferences()
    {
        var functionsFound = Solution.GetDescendantsOfType<Function>().Join(PluginDescriptor.Functions, x => x.GetComponentType(), y => y.Type, (x, y) => new ReferenceFindingResult(x));
        var servicesFound = Solution.GetDescendantsOfType<Service>().Join(PluginDescriptor.Services, x => x.GetComponentType(), y => y.Type, (x, y) => new ReferenceFindingResult(x));

        List<ReferenceFindingResult> customTypes = [];
        var items = Solution.GetDescendants();
        foreach (var cst in PluginDescriptor.Types)
        {
            var references = ReferenceFindingUtilities.FindTypeReferences(items, cst.TypeReference.Id);
            customTypes.AddRange(references);
        }

        // GroupBy keeps groups in the order they are first seen, and First takes the earliest
        // result. This collapses duplicates, such as those Join makes when several descriptors
        // share a Type, or repeats found through several declared types.
        return functionsFound.Concat(servicesFound).Concat(customTypes).GroupBy(rfr => rfr.Path).Select(group => group.First()).ToList();
    }
}
