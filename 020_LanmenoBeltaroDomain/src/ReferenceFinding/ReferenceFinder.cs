/*
 * Finds where a domain item is referenced within its solution, picking a nested finder by the
 * item's runtime kind. Processes are found through function properties. Custom types are found in
 * property types, result types and custom type properties. Functions are found when sibling
 * expressions use them or their execution paths. Settings are found in expressions and in other
 * settings' values. Each result names the item holding the use and, where known, the property.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding
{
    public class ReferenceFinder
    {
        readonly IFinder finder;

        /// <summary>
        /// Any other item kind throws NotSupportedException at construction.
        /// </summary>
        public ReferenceFinder(DomainItem item)
        {
            switch(item)
            {
                case Process process:
                    finder = new ProcessReferenceFinder(process);
                    break;
                case CustomType customType:
                    finder = new CustomTypeReferenceFinder(customType);
                    break;
                case Function function:
                    finder = new FunctionOutputReferenceFinder(function);
                    break;
                case Setting setting:
                    finder = new SettingsReferenceFinder(setting);
                    break;
                default:
                    throw new System.NotSupportedException($"FindReference not supported for {item.GetType()} type.");
            }
        }

        public List<ReferenceFindingResult> FindReferences()
        {
            return finder.FindReferences();
        }

        abstract class Finder<T> : IFinder where T : DomainItem
        {
            public T Item { get; }

            protected Finder(T item)
            {
                Item = item;
            }

            protected abstract void FindReferences(List<ReferenceFindingResult> results);

            /// <summary>
            /// Allocates a new list on each call and lets the subclass append to it, so repeated
            /// calls never share results.
            /// </summary>
            public List<ReferenceFindingResult> FindReferences()
            {
                var results = new List<ReferenceFindingResult>();
                FindReferences(results);
                return results;
            }
        }

        class ProcessReferenceFinder : Finder<Process>
        {
            public ProcessReferenceFinder(Process item) : base(item) { }

            protected override void FindReferences(List<ReferenceFindingResult> results)
            {
                // Every function in the item's solution is searched. A property matches when its
                // value is a process reference with the same Id.
                foreach (var function in Item.GetSolution().GetDescendantsOfType<Function>())
                {
                    foreach (var property in function.Data.Properties)
                    {
                        if (property.Value is IProcessReference processReference && processReference.Id == Item.Id)
                        {
                            // One result per matching property, so a function with two properties
                            // pointing at this process is listed twice.
                            results.Add(new ReferenceFindingResult(function, null, true));
                        }
                    }
                }
            }
        }

        class CustomTypeReferenceFinder : Finder<CustomType>
        {
            public CustomTypeReferenceFinder(CustomType item) : base(item) { }

            protected override void FindReferences(List<ReferenceFindingResult> results)
            {
                // Only functions, execution paths and custom type properties are checked; all
                // other descendants are ignored.
                foreach (var d in Item.GetSolution().GetDescendants())
                {
                    switch (d)
                    {
                        case Function function:
                            var function_hasMatch = false;
                            foreach (var property in function.Data.Properties)
                            {
                                // Property types match on the id directly or inside list wrappers,
                                // but not through the properties of generated types.
                                if (property.Value is ITypeReference typeReference && ContainsNestedId(typeReference))
                                {
                                    results.Add(new ReferenceFindingResult(function, property.Id, true));
                                    function_hasMatch = true;
                                }
                            }
                            // The function's result type is checked only when no property matched,
                            // so the function is not listed a second time for its result. Unlike
                            // the property check, this one also walks into generated types.
                            if (!function_hasMatch && function.Result != null && ContainsReference(function.Result))
                            {
                                results.Add(new ReferenceFindingResult(function, null, true));
                            }
                            break;
                        case ExecutionPath path:
                            if (path.Result != null && ContainsReference(path.Result))
                            {
                                results.Add(new ReferenceFindingResult(path, null, true));
                            }
                            break;
                        case CustomTypeProperty prop:
                            if (ContainsNestedId(prop.TypeReference))
                            {
                                // Reported on the type that owns the property, with the property's
                                // name.
                                results.Add(new ReferenceFindingResult(prop.Parent, prop.Name, true));
                            }
                            break;
                    }
                }
            }

            bool ContainsReference(ITypeReference typeReference)
            {
                // Starts the walk with an empty set of visited ids.
                return ContainsReference(typeReference, new HashSet<string>());
            }

            bool ContainsReference(ITypeReference typeReference, HashSet<string> processedTypeReferenceIds)
            {
                // The visited set stops the walk on cycles between generated types. An id already
                // seen returns false, so a type whose property refers back to it ends after one
                // visit.
                if(typeReference == null || processedTypeReferenceIds.Contains(typeReference.Id))
                {
                    return false;
                }

                processedTypeReferenceIds.Add(typeReference.Id);

                // A generated type matches if the type of any of its properties matches, searched
                // depth first; a type that is not generated is checked only by its id and its list
                // content.
                return ContainsNestedId(typeReference)
                    || typeReference.IsGenerated && typeReference.GetProperties().Any(p => ContainsReference(p.TypeReference, processedTypeReferenceIds));
            }

            bool ContainsNestedId(ITypeReference typeReference)
            {
                // Unwraps one IsList level per call, so a list of lists of this type matches after
                // two recursive calls.
                return typeReference.Id == Item.Id
                    || (typeReference.IsList && ContainsNestedId(typeReference.GetEnumerableContentType()));
            }
        }

        class FunctionOutputReferenceFinder : Finder<Function>
        {
            public FunctionOutputReferenceFinder(Function item) : base(item) { }

            protected override void FindReferences(List<ReferenceFindingResult> results)
            {
                // Searches only the functions under this function's parent, skipping the function
                // itself by Id.
                foreach (var function in Item.Parent.GetDescendantsOfType<Function>().Where(f => f.Id != Item.Id))
                {
                    // Built once per function, so results show designer display names instead of
                    // raw property ids.
                    IReadOnlyDictionary<string, string> displayNameMapping = GetPropertyDisplayNameMapping(function);

                    foreach (var property in function.Data.Properties)
                    {
                        // An expression counts when any of its references points at this function
                        // or at one of its execution paths.
                        if (property.Value is IExpression expression && expression.References.Any(r => r.Id == Item.Id || Item.ExecutionPaths.Any(p => r.Id == p.Id)))
                        {
                            // Falls back to the raw property id when the designer lists no such
                            // property.
                            string displayName = displayNameMapping.ContainsKey(property.Id) ? displayNameMapping[property.Id] : property.Id;
                            results.Add(new ReferenceFindingResult(function, displayName, false));
                        }
                    }
                }
            }

            static IReadOnlyDictionary<string, string> GetPropertyDisplayNameMapping(Function function)
            {
                var dictionary = new Dictionary<string, string>();
                // The designer is created with a null argument only to read its property metadata:
                // keys are property ids, values are display names.
                var designerProperties = function.CreateDesigner(null).Properties;
                foreach (var designerProperty in designerProperties)
                    dictionary.Add(designerProperty.Key, designerProperty.Value.DisplayName);
                return dictionary.ToImmutableDictionary();
            }
        }

        class SettingsReferenceFinder : Finder<Setting>
        {
            /// <summary>
            /// Resolved once, when the finder is constructed.
            /// </summary>
            readonly ISettingReferenceExtractor referenceReferenceExtractor = Resolver.Get<ISettingReferenceExtractor>();

            public SettingsReferenceFinder(Setting item) : base(item) { }

            protected override void FindReferences(List<ReferenceFindingResult> results)
            {
                // Functions and services are searched through their expression properties, and
                // other settings through references extracted from their Value.
                foreach (var descendant in Item.GetSolution().GetDescendants())
                {
                    switch (descendant)
                    {
                        case Function function:
                            AddComponentFindResults(results, function, function.Data.Properties);
                            break;
                        case Service service:
                            AddComponentFindResults(results, service, service.Data.Properties);
                            break;
                        case Setting setting:
                            var settings = referenceReferenceExtractor.ExtractReferences(setting.Value)
                                .Where(s => s.SettingName == Item.Name);

                            // Adds one result per matching reference, so a setting whose value
                            // names this setting twice is listed twice, each time under the
                            // property name "Value".
                            foreach (var settingReference in settings)
                            {
                                results.Add(new ReferenceFindingResult(setting, "Value", true));
                            }

                            break;
                    }
                }
            }

            void AddComponentFindResults(List<ReferenceFindingResult> results, Component component, IEnumerable<ImmutablePropertyData> propertiesToSearch)
            {
                foreach (var property in propertiesToSearch)
                {
                    // The Name check runs first, so Single only sees the paths of settings
                    // references. Single requires such a path to have exactly one element and
                    // throws otherwise.
                    if (property.Value is IExpression expression && expression.References.Any(r => r.Name == ResourceIds.Settings && r.PropertyPath.Single().Name == Item.Name))
                    {
                        // One result per matching property, keyed by the property id rather than a
                        // display name.
                        results.Add(new ReferenceFindingResult(component, property.Id, false));
                    }
                }
            }
        }
    }
}
