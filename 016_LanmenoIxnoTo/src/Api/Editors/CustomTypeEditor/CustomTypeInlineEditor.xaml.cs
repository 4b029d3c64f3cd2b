using System;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Editors.CustomTypeEditor
{
    /// <summary>
    /// Interaction logic for CustomTypeInlineEditor.xaml: shows the number of fields and opens the
    /// custom type editor.
    /// </summary>
    public partial class CustomTypeInlineEditor : UserControl
    {
        public CustomTypeInlineEditor()
        {
            InitializeComponent();
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var propertyItemValue = DataContext as PropertyItemValue
                ?? throw new Exception($"DataContext must be of type {nameof(PropertyItemValue)}.");
            // The edited property belongs to the custom type item shown in the grid.
            if (propertyItemValue.ParentProperty.Component is Model.CustomType customType)
                customType.Controller.OpenCustomTypeEditor(customType);
        }
    }
}
