/*
 * Finds where a type, identified by its type reference id, is used among a set of domain items. A
 * function matches as a whole when its component type is a type provider creating that type.
 * Functions and services also match for each data property holding that type reference. Custom
 * type properties match through their declared type. A collection type also matches when its
 * innermost element type has the id.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Plugins;

internal class ReferenceFindingUtilities
{
    public static List<ReferenceFindingResult> FindTypeReferences(IEnumerable<DomainItem> allChildrenOfSolution, string typeReferenceIdOfTypeToFind)
    {
        List<ReferenceFindingResult> referenceFindingResults = [];

        var typeReferenceFactory = Resolver.Get<ITypeReferenceFactory>();

        foreach (var item in allChildrenOfSolution)
        {
            if (item is Function function)
            {
                // Activator runs only when the component type implements ITypeProvider, and it
                // needs a parameterless constructor. A fresh instance is made for each function on
                // every call, just to compare the id of the type it creates.
                if (typeof(ITypeProvider).IsAssignableFrom(function.GetComponentType()) && ((ITypeProvider)Activator.CreateInstance(function.GetComponentType())).CreateTypeReference(typeReferenceFactory).Id == typeReferenceIdOfTypeToFind)
                {
                    referenceFindingResults.Add(new ReferenceFindingResult(item));
                }

                // Properties are still searched after a whole-item hit, so one function can appear
                // once as itself and once for each matching property.
                SearchProperties(function.Data.Properties, typeReferenceIdOfTypeToFind, referenceFindingResults, function);
            }
            else if (item is Service service)
            {
                SearchProperties(service.Data.Properties, typeReferenceIdOfTypeToFind, referenceFindingResults, service);
            }
            else if (item is CustomTypeProperty customTypeProperty)
            {
                if (ContainsTypeReference(typeReferenceIdOfTypeToFind, customTypeProperty.TypeReference))
                {
                    referenceFindingResults.Add(new ReferenceFindingResult(customTypeProperty.Parent, customTypeProperty.Name));
                }
            }
        }
        return referenceFindingResults;
    }

    private static void SearchProperties(IEnumerable<ImmutablePropertyData> propertyData, string typeReferenceIdOfTypeToFind, List<ReferenceFindingResult> results, DomainItem domainItem)
    {
        foreach (ImmutablePropertyData property in propertyData)
        {
            if (property.Value is ITypeReference type && ContainsTypeReference(typeReferenceIdOfTypeToFind, type))
            {
                results.Add(new ReferenceFindingResult(domainItem, property.Id));
            }
        }
    }

    /// <summary>
    /// Example: a list of lists of Address is unwrapped twice to Address. Only the outer id and
    /// this innermost id are compared, never the id of the middle list.
    /// </summary>
    static bool ContainsTypeReference(string typeReferenceId, ITypeReference typeReferenceToSearch) => typeReferenceToSearch.Id == typeReferenceId ||
        (typeReferenceToSearch.IsEnumerable && GetEnumerableType(typeReferenceToSearch).Id == typeReferenceId);

    static ITypeReference GetEnumerableType(ITypeReference listTypeReference)
    {
        var enumerableType = listTypeReference;
        while (enumerableType.IsEnumerable)
        {
            enumerableType = enumerableType.GetEnumerableContentType();
        }
        return enumerableType;
    }
}
