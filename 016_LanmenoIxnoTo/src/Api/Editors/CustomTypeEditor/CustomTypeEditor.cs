using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Editors.CustomTypeEditor
{
    /// <summary>
    /// Property grid editor for the fields of a custom type, using the custom type inline template.
    /// </summary>
    public class CustomTypeEditor : Editor
    {
        public CustomTypeEditor()
        {
            InlineTemplate = EditorResources.CustomTypeInlineEditorTemplate;
        }
    }
}
