/*
 * A property-grid editor whose only setup is to assign the instance-value inline template from
 * EditorResources as its inline template.
 */
using Lanmeno.IxnoTo.Api.Editors.ProcessInlineEditor;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Editors.InstanceValueInlineEditor
{
    public class InstanceValueEditor : Editor
    {
        public InstanceValueEditor()
        {
            InlineTemplate = EditorResources.InstanceValueInlineEditorTemplate;
        }
    }
}
