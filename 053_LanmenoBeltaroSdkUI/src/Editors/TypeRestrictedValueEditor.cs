using System.Windows;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.Beltaro.Sdk.UI.Editors
{
    /// <summary>
    /// Property grid editor for a value picked from the data in scope whose type fits the
    /// property's compiled type. Its template comes from the designer.
    /// </summary>
    public class TypeRestrictedValueEditor : Editor
    {
        /// <summary>
        /// Set by the designer before any grid creates this editor.
        /// </summary>
        public static DataTemplate EditorInlineTemplate { get; set; }

        public TypeRestrictedValueEditor()
        {
            InlineTemplate = EditorInlineTemplate;
        }
    }
}
