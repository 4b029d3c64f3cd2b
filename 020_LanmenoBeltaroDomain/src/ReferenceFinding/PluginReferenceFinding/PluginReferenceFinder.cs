/*
 * Collects the places in a solution that use any part of a plugin: functions and services whose
 * component type matches one of the plugin's function or service descriptors, plus items that
 * refer to any of the plugin's types. The three result sets are merged and deduplicated.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.PluginReferenceFinding
{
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
            // Join pairs each function with each descriptor of equal type, yielding one result per
            // matching pair, without a property name.
            IEnumerable<ReferenceFindingResult> functions = Solution.GetDescendantsOfType<Function>()
            .Join(
                PluginDescriptor.Functions,
                x => x.GetComponentType(),
                y => y.Type,
                (x, y) => new ReferenceFindingResult(x, null, true));

            IEnumerable<ReferenceFindingResult> services = Solution.GetDescendantsOfType<Service>()
                .Join(
                    PluginDescriptor.Services,
                    x => x.GetComponentType(),
                    y => y.Type,
                    (x, y) => new ReferenceFindingResult(x, null, true));

            var customTypeReferenceFindingResults = new List<ReferenceFindingResult>();

            // Fetched once and passed to the search for every plugin type.
            var allItemsInSolution = Solution.GetDescendants();

            foreach (var typeDescriptor in PluginDescriptor.Types)
            {
                var customTypeReferences = ReferenceFindingUtilities.FindTypeReferences(allItemsInSolution, typeDescriptor.TypeReference.Id);
                customTypeReferenceFindingResults.AddRange(customTypeReferences);
            }

            // Grouping by Path keeps the first result for each path, in the order functions,
            // services, then type references. For example, a function found both by Join and by a
            // type search keeps only its Join result.
            return functions.Concat(services).Concat(customTypeReferenceFindingResults)
                .GroupBy(rfr => rfr.Path).Select(group => group.First()).ToList();
        }
    }
}
