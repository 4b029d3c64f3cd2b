using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.UI.Editors;
using Lanmeno.Beltaro.Plugin.UI;
using Lanmeno.Beltaro.Components.Standard.Editors.ConditionsEditor.Models;
using System.Windows;
using Lanmeno.Beltaro.Components.Standard.Editors.ConditionsEditor;
using Lanmeno.Beltaro.Plugin.Utilities;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Components.Standard.Editors.ConditionsEditor
{
    /// <summary>
    /// Editor to configure the conditions to be applied
    /// in the condition activity.
    /// </summary>
    public class ConditionsEditor : IPropertyEditor
    {
        public ConditionsEditor()
        {
            // The inline template is taken from shared editor resources when the editor is
            // constructed and stays fixed, because its setter is private.
            InlineTemplate = EditorResources.ConditionsInlineEditorTemplate;
        }

        /// <summary>
        /// The name to be displayed for the editor.
        /// </summary>
        public string Name
        {
            get 
            { 
                return "Conditions Editor"; 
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
                // Null means the default editor icon is used.
                return null;
            }
        }

        /// <summary>
        /// Editor to be displayed inline in the Properties Panel.
        /// </summary>
        public System.Windows.DataTemplate InlineTemplate { get; private set; }

        /// <summary>
        /// Displays the conditions editor window.
        /// </summary>
        /// <param name="property">The property being edited.</param>
        /// <param name="designer">The function designer in which the property resides.</param>
        public void EditValue(Property property, object designer)
        {
            // The cast assumes the caller passes a FunctionDesigner; any other object throws
            // InvalidCastException before the window opens.
            var vm = new ConditionViewModel(property, (FunctionDesigner)designer);
            // Unlike the other editors, this one opens a separate window built on the view model,
            // in addition to its inline template.
            ConditionsWindowEditor.Display(vm);
        }
    }
}
