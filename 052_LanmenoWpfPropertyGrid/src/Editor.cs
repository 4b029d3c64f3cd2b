using System.Windows;

namespace Lanmeno.Wpf.PropertyGrid
{
    /// <summary>
    /// Base class of the property editors named by <see cref="Metadata.PropertyEditorAttribute"/>.
    /// The grid shows the property through <see cref="InlineTemplate"/>, whose DataContext is the
    /// property's <see cref="PropertyItemValue"/>.
    /// </summary>
    public class Editor
    {
        /// <summary>
        /// The template shown in the property's row; when null the grid's default text box is used.
        /// </summary>
        public DataTemplate InlineTemplate { get; set; }
    }
}
