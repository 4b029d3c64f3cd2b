using System.Threading.Tasks;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties
{
    /// <summary>
    /// An editor that a property offers for its value.
    /// </summary>
    public interface IPropertyEditor
    {
        string Name { get; }

        /// <summary>
        /// Edits the property's value for the given designer; editingTask is the editing still
        /// running when this returns, or null.
        /// </summary>
        void EditValue(IDesignerProperty property, object designer, out Task editingTask);
    }
}
