/*
 * Instantiates a property editor type once, keeps both the type and the instance, and provides a
 * display text for it.
 */
using System;
using Lanmeno.Beltaro.Plugin.UI.Editors;

namespace Lanmeno.IxnoTo.API.Helpers
{
    class PropertyEditorEntry
    {
        public PropertyEditorEntry(Type editorType)
        {
            this.PropertyEditorType = editorType;
            // Activator needs a public parameterless constructor; a type that is not an
            // IPropertyEditor becomes null through the cast and is rejected below.
            this.PropertyEditor = Activator.CreateInstance(editorType) as IPropertyEditor;
            if (this.PropertyEditor == null)
            {
                throw new Exception(string.Format("[{0}] is not of type {1}.", editorType.Name, typeof(IPropertyEditor).Name));
            }
        }

        public Type PropertyEditorType { get; private set; }

        public IPropertyEditor PropertyEditor { get; private set; }

        public override string ToString()
        {
            // Falls back to the runtime type name when the editor has no name.
            if (!string.IsNullOrEmpty(this.PropertyEditor.Name))
            {
                return this.PropertyEditor.Name;
            }
            else
            {
                return PropertyEditor.GetType().Name;
            }
        }
    }
}
