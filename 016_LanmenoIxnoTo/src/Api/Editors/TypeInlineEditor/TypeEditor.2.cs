using System.Windows;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.API.Editors.TypeInlineEditor
{
    /// <summary>
    /// Property-grid editor that renders type values with a shared inline template.
    /// </summary>
    public class TypeEditor : Editor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeEditor"/> class.
        /// </summary>
        public TypeEditor()
        {
            InlineTemplate = EditorResources.TypeValueInlineEditorTemplate;
        }
    }
}
