using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.IxnoTo.Api.CustomTypes;

/// <summary>
/// Provides reflection helpers for working with custom-type providers.
/// </summary>
public static class CustomTypeReflection
{
    /// <summary>
    /// Determines whether the supplied type is marked as a custom-type provider.
    /// </summary>
    /// <param name="candidate">The <see cref="Type" /> to inspect for provider metadata.</param>
    /// <returns><see langword="true" /> if the type exposes <see cref="CustomTypeProviderAttribute" />; otherwise <see langword="false" />.</returns>
    public static bool IsCustomType(Type candidate) => candidate.GetCustomAttributes(false)
        .OfType<CustomTypeProviderAttribute>()
        .Any();

    /// <summary>
    /// Gets the <see cref="CustomTypeProviderAttribute.ValuePropertyName" /> for the supplied provider type.
    /// </summary>
    /// <param name="customTypeProvider">The custom-type provider whose metadata should be inspected.</param>
    /// <returns>The name of the value-holding property declared by the provider.</returns>
    public static string GetValuePropertyName(Type customTypeProvider) => customTypeProvider
        .GetCustomAttributes(false)
        .OfType<CustomTypeProviderAttribute>()
        .FirstOrDefault()
        ?.ValuePropertyName
            ?? throw new Exception("CustomType ValuePropertyName was not found.");

    /// <summary>
    /// Returns the first match in the order of searchSet and throws on an empty set or no match.
    /// GetCustomAttributes(false) ignores inherited attributes, so a subclass of a provider only
    /// matches if it declares the attribute itself.
    /// </summary>
    internal static Type FindCustomType(IEnumerable<Type> searchSet) => searchSet
        .FirstOrDefault(IsCustomType)
            ?? throw new Exception("CustomType provider was not found.");
}
