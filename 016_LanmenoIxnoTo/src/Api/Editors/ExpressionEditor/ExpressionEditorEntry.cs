/*
 * Runs one expression editing session: each Execute builds a new ExpressionEditor for the stored
 * controller, shows it modally, returns its result and edited expression, and disposes the window
 * afterward.
 */
using Lanmeno.IxnoTo.Api.Editors.ExpressionEditor;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.IxnoTo.Api.Editors.ExpressionEditor
{
    public class ExpressionEditorEntry
    {
        private readonly UIController controller;
        public ExpressionEditorEntry(UIController controller)
        {
            this.controller = controller;
        }

        public bool Execute(object value, ScopedData scopedData, out CSharpExpression modifiedValue, IDesignerProperty modifiedProperty = null)
        {
            // The using block disposes the editor even if Execute throws.
            using (var editor = new ExpressionEditor(controller))
            {
                return editor.Execute(value, scopedData, out modifiedValue, modifiedProperty);
            }
        }

        public override string ToString()
        {
            return "Expression Editor";
        }
    }
}
