using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.UI.Editors.Debug.CompexTypeEditor.Models;

/// <summary>
/// A value the user enters for a parameter of the component being debugged.
/// </summary>
public abstract class DebugValueViewModel
{
    protected DebugValueViewModel(ITypeProperty property, string value)
    {
        DataType = property;
        Value = value;
    }

    /// <summary>
    /// The parameter the value is for.
    /// </summary>
    public ITypeProperty DataType { get; }

    /// <summary>
    /// The value as the user typed it.
    /// </summary>
    public string Value { get; set; }

    public abstract string Name { get; }

    /// <summary>
    /// The value as a JSON name/value pair.
    /// </summary>
    internal abstract string ToJson();
}
