/*
 * Property grid editor whose inline template is the type template from the editor resources.
 */
using Lanmeno.Wpf.PropertyGrid;
using Lanmeno.IxnoTo.Api.Editors;

namespace Lanmeno.IxnoTo.Api.Editors.TypeInlineEditor
{
    public class TypeEditor : Editor
    {
        public TypeEditor()
            : base()
        {
            InlineTemplate = EditorResources.TypeValueInlineEditorTemplate;
        }
    }
}
