/*
 * Property grid editor whose inline template is the service value template from the editor
 * resources.
 */
using Lanmeno.Wpf.PropertyGrid;
using Lanmeno.IxnoTo.Api.Editors;

namespace Lanmeno.IxnoTo.Api.Editors.ServiceInlineEditor
{
    class ServiceEditor : Editor
    {
        public ServiceEditor()
            : base()
        {
            InlineTemplate = EditorResources.ServiceValueInlineEditorTemplate;
        }
    }
}
