using System;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor
{
    /// <summary>
    /// Interaction logic for ProcessParameterInlineEditor.xaml: shows the parameter's type and
    /// opens the process parameter editor.
    /// </summary>
    public partial class ProcessParameterInlineEditor : UserControl
    {
        public ProcessParameterInlineEditor()
        {
            InitializeComponent();
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var propertyItemValue = DataContext as PropertyItemValue
                ?? throw new Exception($"DataContext must be of type {nameof(PropertyItemValue)}.");
            // The edited property belongs to the parameter item shown in the grid.
            if (propertyItemValue.ParentProperty.Component is Model.ProcessBaseParameter processBaseParameter)
                processBaseParameter.Controller.OpenProcessParameterEditor(processBaseParameter, "Edit Fields");
        }
    }
}
