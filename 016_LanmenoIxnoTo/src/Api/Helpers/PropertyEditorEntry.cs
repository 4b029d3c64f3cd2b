/*
 * Wraps an IPropertyEditor for listing. ToString shows the editor's Name or, when that is null or
 * empty, its runtime type name.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    internal class PropertyEditorEntry
    {
        public PropertyEditorEntry(IPropertyEditor propertyEditor)
        {
            PropertyEditor = propertyEditor;
        }

        public IPropertyEditor PropertyEditor { get; }

        public System.Type PropertyEditorType => PropertyEditor.GetType();

        public override string ToString()
        {
            return string.IsNullOrEmpty(PropertyEditor.Name)
                ? PropertyEditor.GetType().Name
                : PropertyEditor.Name;
        }
    }
}
