/*
 * Finds uses of a setting, matched by name rather than Id, across the solution. Function and
 * service properties count when their expressions reference the Settings resource with a path
 * naming the setting. Other settings count when the resolved extractor finds the name in their
 * Value.
 */
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Items
{
    internal sealed class SettingsReferenceFinder : Finder<Setting>
    {
        /// <summary>
        /// The extractor is resolved from the Resolver each time a finder is constructed.
        /// </summary>
        private readonly ISettingReferenceExtractor referenceReferenceExtractor = Resolver.Get<ISettingReferenceExtractor>();

        public SettingsReferenceFinder(Setting item) : base(item) { }
        
        protected override void FindReferences(List<ReferenceFindingResult> results)
        {
            foreach (var subItem in Item.GetSolution().GetDescendants())
            {
                switch (subItem)
                {
                    case Function function:
                        AddComponentFindResults(results, function, function.Data.Properties);
                        break;
                    case Service service:
                        AddComponentFindResults(results, service, service.Data.Properties);
                        break;
                    // This case also reaches the searched setting itself. Each matching extracted
                    // reference adds its own result, so a value naming the setting twice yields
                    // two identical entries.
                    case Setting setting:
                        var settingReferences = referenceReferenceExtractor.ExtractReferences(setting.Value);
                        foreach (var reference in settingReferences.Where(m => m.SettingName == Item.Name))
                        {
                            results.Add(new(setting, "Value", true));
                        }
                        break;
                }
            }
        }

        private void AddComponentFindResults(List<ReferenceFindingResult> results, Component component, IEnumerable<ImmutablePropertyData> propertiesToSearch)
        {
            foreach (var property in propertiesToSearch)
            {
                if (property.Value is IExpression expression &&
                    expression.References.Any(r => r.Name == ResourceIds.Settings && r.PropertyPath.Single().Name == Item.Name))
                {
                    results.Add(new(component, property.Id, false));
                }
            }
        }
    }
}
