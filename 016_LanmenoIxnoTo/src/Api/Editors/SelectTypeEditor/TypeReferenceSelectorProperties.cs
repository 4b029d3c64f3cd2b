using Lanmeno.Beltaro.Sdk.UI.Controls;

namespace Lanmeno.IxnoTo.Api.Editors.SelectTypeEditor
{
    /// <summary>
    /// The type choices a <see cref="SelectTypeDialog"/> offers, taken over from the selector that opens it.
    /// </summary>
    public record TypeReferenceSelectorProperties(
        bool IncludeDefault,
        TypeReferenceSelector.DisplayOption IncludeBuiltInCompiledTypes,
        bool IncludeBuiltInListTypes,
        bool IncludeCustomTypes,
        bool IncludePluginTypes);
}
