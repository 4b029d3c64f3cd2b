/*
 * Finds functions that consume a function's output. Among the other functions under the same
 * parent, any property whose expression references the function or one of its execution paths is
 * reported. The report uses the property's designer display name when one exists, or else the
 * property's Id.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Items
{
    internal sealed class FunctionOutputReferenceFinder : Finder<Function>
    {
        public FunctionOutputReferenceFinder(Function item) : base(item) { }

        protected override void FindReferences(List<ReferenceFindingResult> results)
        {
            // The search covers only descendants of the item's parent and skips the function
            // itself.
            foreach (var function in Item.Parent.GetDescendantsOfType<Function>().Where(f => f.Id != Item.Id))
            {
                var propertyDisplayNameMapping = GetPropertyDisplayNameMapping(function);
                foreach (var property in function.Data.Properties)
                {
                    if (property.Value is IExpression expression &&
                        expression.References.Any(r => r.Id == Item.Id || Item.ExecutionPaths.Any(p => r.Id == p.Id)))
                    {
                        var propertyName = propertyDisplayNameMapping.ContainsKey(property.Id)
                            ? propertyDisplayNameMapping[property.Id]
                            : property.Id;
                        results.Add(new(function, propertyName, false));
                    }
                }
            }
        }

        /// <summary>
        /// Maps property Ids to display names from a designer created with a null argument.
        /// Dictionary.Add throws if the designer repeats a key.
        /// </summary>
        private static IReadOnlyDictionary<string, string> GetPropertyDisplayNameMapping(Function function)
        {
            var dictionary = new Dictionary<string, string>();
            var designer = function.CreateDesigner(null);
            foreach (var property in designer.Properties)
            {
                dictionary.Add(property.Key, property.Value.DisplayName);
            }
            return dictionary.ToImmutableDictionary();
        }
    }
}
