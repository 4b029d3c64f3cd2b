using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor
{
    /// <summary>
    /// Property grid editor for the fields of a process parameter or result, using the process
    /// parameter inline template.
    /// </summary>
    public class ProcessParameterEditor : Editor
    {
        public ProcessParameterEditor()
        {
            InlineTemplate = EditorResources.ProcessParameterInlineEditorTemplate;
        }
    }
}
