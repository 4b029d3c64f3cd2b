using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.IxnoTo.API.Controls.StringEditor;

namespace Lanmeno.IxnoTo.API.Editors
{
    /// <summary>
    /// A default edit control, used if no custom plugin editor inline controls are available.
    /// </summary>
    public partial class DefaultInlineEditor : UserControl
    {
        public DefaultInlineEditor()
        {
            // The string editor is left out when the control is loaded by the XAML designer.
            this.InitializeComponent();

            // Check if control is parsed in the designer, for some reason XmlnsDefinition.Category="Custom" does not work
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.ConfigureStringEditor();
            }
        }

        /// <summary>
        /// Creates a string editor.
        /// </summary>
        private void ConfigureStringEditor()
        {
            // NOTE: This does not work in the designer
            this.containerStackPanel.Children.Clear();

            // The editor binds to the StringValue property of the data context.
            StringEditor stringEditor = new StringEditor(propertyName: "StringValue");
            this.containerStackPanel.Children.Add(stringEditor.Editor);
        }
    }
}
