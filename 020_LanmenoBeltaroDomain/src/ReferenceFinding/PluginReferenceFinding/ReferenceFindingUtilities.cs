/*
 * Scans solution items for uses of one type reference id and returns a result for each hit. A
 * function is checked through the type it provides, when its component type implements
 * ITypeProvider, and through its property values. A service is checked through its property
 * values, and a custom type property through its declared type. Property and custom-type checks
 * also look through enumerable wrappers to the innermost element type.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System.Collections.Generic;
using Lanmeno.Beltaro.AssemblyResolution;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.PluginReferenceFinding
{
    internal class ReferenceFindingUtilities
    {
        public static List<ReferenceFindingResult> FindTypeReferences(IEnumerable<DomainItem> allChildrenOfSolution, string typeReferenceIdOfTypeToFind)
        {
            List<ReferenceFindingResult> result = new List<ReferenceFindingResult>();
            // Taken once and handed to each ITypeProvider so that it can build the reference whose
            // id is compared.
            ITypeReferenceFactory typeReferenceFactory = Resolver.Get<ITypeReferenceFactory>();

            foreach (var domainItem in allChildrenOfSolution)
            {
                if (domainItem is Function)
                {
                    Function function = domainItem as Function;

                    if (typeof(ITypeProvider).IsAssignableFrom(function.GetComponentType()))
                    {
                        // The provider is created with its parameterless constructor only to ask
                        // for its type reference; a match gives a result on the function with no
                        // property name.
                        ITypeProvider functionProvider = (ITypeProvider)System
                            .Activator.CreateInstance(function.GetComponentType());

                        if (functionProvider.CreateTypeReference(typeReferenceFactory).Id == typeReferenceIdOfTypeToFind)
                        {
                            result.Add(new ReferenceFindingResult(domainItem, null, true));
                        }
                    }

                    // Runs for every function, whether or not the provided type matched, so one
                    // function can yield a whole-item result and several property results.
                    SearchProperties(function.Data.Properties, typeReferenceIdOfTypeToFind, result, function);
                }
                else if (domainItem is Service)
                {
                    Service service = domainItem as Service;

                    SearchProperties(service.Data.Properties, typeReferenceIdOfTypeToFind, result, service);
                }
                else if (domainItem is CustomTypeProperty)
                {
                    CustomTypeProperty customTypeProperty = domainItem as CustomTypeProperty;

                    if (ContainsTypeReference(typeReferenceIdOfTypeToFind, customTypeProperty.TypeReference))
                    {
                        // The hit is reported on the item that owns the property, with the
                        // property's name.
                        result.Add(new ReferenceFindingResult(customTypeProperty.Parent, customTypeProperty.Name, true));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only values that are ITypeReference are inspected; every other value is skipped. Each
        /// match adds a result carrying the property's Id.
        /// </summary>
        static void SearchProperties(IEnumerable<ImmutablePropertyData> propertyData, string typeReferenceIdOfTypeToFind, List<ReferenceFindingResult> results, DomainItem domainItem)
        {
            foreach (var d in propertyData)
            {
                if (d.Value is ITypeReference)
                {
                    var typeReference = d.Value as ITypeReference;

                    if (ContainsTypeReference(typeReferenceIdOfTypeToFind, typeReference))
                    {
                        results.Add(new ReferenceFindingResult(domainItem, d.Id, true));

                    }
                }
            }
        }

        static bool ContainsTypeReference(string typeReferenceId, ITypeReference typeReferenceToSearch)
        {
            // Matches the reference itself or, for an enumerable, only its innermost element type.
            // For a list of lists of X, X and the outer list are compared, but the inner list is
            // not.
            return typeReferenceToSearch.Id == typeReferenceId || (typeReferenceToSearch.IsEnumerable && (GetEnumerableType(typeReferenceToSearch).Id == typeReferenceId));
        }

        static ITypeReference GetEnumerableType(ITypeReference listTypeReference)
        {
            ITypeReference typeReference = listTypeReference;
            while (typeReference.IsEnumerable)
            {
                typeReference = typeReference.GetEnumerableContentType();
            }

            return typeReference;
        }
    }
}
