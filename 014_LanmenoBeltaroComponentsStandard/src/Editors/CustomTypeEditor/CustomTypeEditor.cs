using System;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.UI.Editors;
using System.Xaml;
using System.Windows;
using Lanmeno.Beltaro.Components.Standard.Editors.CustomTypeEditor;

namespace Lanmeno.Beltaro.Components.Standard.Editors.CustomTypeEditor
{
    /// <summary>
    /// Editor used to select a custom type from a list of available
    /// custom types.
    /// </summary>
    public class CustomTypeEditor : IPropertyEditor
    {
        public CustomTypeEditor()
        {
            // The inline template comes from shared editor resources and is set only here, since
            // the setter is private, so each instance keeps the template it was created with.
            InlineTemplate = EditorResources.CustomTypeInlineEditorTemplate;
        }
        
        /// <summary>
        /// The name to be displayed for the editor.
        /// </summary>
        public string Name
        {
            get
            {
                return "Custom Type Editor";
            }
        }

        /// <summary>
        /// The name of the editor's icon resource (or null
        /// for the default editor icon).
        /// </summary>
        public string IconResourcePath
        {
            get
            {
                // Null selects the default editor icon.
                return null;
            }
        }

        /// <summary>
        /// Editor to be displayed inline in the Properties Panel.
        /// </summary>
        public System.Windows.DataTemplate InlineTemplate { get; private set; }

        /// <summary>
        /// Edits a property value.
        /// </summary>
        /// <param name="property">The property being edited.</param>
        /// <param name="designer">The function designer in which the property resides.</param>
        public void EditValue(Property property, object designer)
        {
            // Custom types are picked only through the inline template; opening a separate editor
            // for this property always throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
