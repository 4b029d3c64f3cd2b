using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

/// <summary>
/// Converts Beltaro 5 types into type references of the current version.
/// </summary>
public static class TypeReferenceExtensions
{
    /// <summary>
    /// A custom type becomes a reference to its converted custom type, a list a list of its
    /// converted item type, a named type the compiled type its (mapped) name resolves to, and any
    /// other type a generated type of its converted properties. No type gives null.
    /// </summary>
    public static ITypeReference Convert(
        this Beltaro5.Data.TypeReference typeReference,
        ITypeReferenceFactory typeReferenceFactory,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap)
    {
        if (typeReference is null)
            return null;
        if (typeReference.CustomTypeId is not null)
            return customTypeMap[typeReference.CustomTypeId].ToTypeReference();
        if (typeReference.ListItemType is not null)
            return typeReferenceFactory.CreateList(typeReference.ListItemType.Convert(typeReferenceFactory, customTypeMap, processMap));
        if (typeReference.TypeName is not null)
            return typeReferenceFactory.CreateCompiled(TypeHelpers.GetType(typeReference.TypeName));

        return typeReferenceFactory.CreateGenerated(typeReference.Properties
            .Select(p => typeReferenceFactory.CreateTypeProperty(new TypePropertyDetail(p.Name,
                p.Type.Convert(typeReferenceFactory, customTypeMap, processMap), AccessType.ReadWrite)))
            .ToArray());
    }

    /// <summary>
    /// The service parameters of a Beltaro 5 event data type, as a type of their own; the current
    /// version does not use them.
    /// </summary>
    public static Beltaro5.Data.TypeReference CreateUnusedServiceParametersType(this Beltaro5.Data.TypeReference dataType)
        => new() { Properties = dataType.Properties.ToArray() };
}
