namespace Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties
{
    /// <summary>
    /// An editor that a property offers for its value.
    /// </summary>
    public interface IPropertyEditor
    {
        string Name { get; }
    }
}
