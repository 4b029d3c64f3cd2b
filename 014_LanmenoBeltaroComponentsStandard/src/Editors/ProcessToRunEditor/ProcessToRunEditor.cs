using System;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.UI.Editors;

namespace Lanmeno.Beltaro.Components.Standard.Editors.ProcessToRunEditor
{
    /// <summary>
    /// Editor used to select the process to run from a
    /// list of available processes.
    /// </summary>
    public class ProcessToRunEditor : IPropertyEditor
    {
        public ProcessToRunEditor()
        {
            // The template is read from shared editor resources once, when the editor is created,
            // and cannot be replaced afterwards because the setter is private.
            InlineTemplate = EditorResources.ProcessToRunInlineEditorTemplate;
        }

        /// <summary>
        /// The name to be displayed for the editor.
        /// </summary>
        public string Name
        {
            get
            {
                // Fixed display name for this editor in the properties panel.
                return "Process To Run Editor";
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
                // Null makes the panel show the default editor icon.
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
            // This editor only works inline through InlineTemplate, so any call to open a separate
            // editor fails with NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
