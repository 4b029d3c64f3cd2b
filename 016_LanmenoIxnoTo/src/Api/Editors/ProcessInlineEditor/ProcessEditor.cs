/*
 * A property-grid editor, visible only inside its assembly, whose only setup is to use the
 * process-value inline template from EditorResources.
 */
using Lanmeno.IxnoTo.Api.Editors.ProcessInlineEditor;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Editors.ProcessInlineEditor
{
    internal class ProcessEditor : Editor
    {
        public ProcessEditor()
        {
            InlineTemplate = EditorResources.ProcessValueInlineEditorTemplate;
        }
    }
}
