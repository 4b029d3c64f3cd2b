using System.Windows;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.Api.Editors.CustomTextEditor
{
    /// <summary>
    /// Interaction logic for CustomTextEditor.xaml
    /// </summary>
    public partial class CustomTextEditor : CustomWindow
    {
        protected override bool PersistLayout => true;

        public CustomTextEditor()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Activated += (_, _) => textBox.Focus();
        }

        /// <summary>
        /// modifiedValue stays null unless the user confirms with OK.
        /// </summary>
        public bool Execute(string value, out string modifiedValue)
        {
            modifiedValue = null;
            textBox.Text = value ?? string.Empty;

            var result = ShowDialog() == true;
            if (result)
                modifiedValue = textBox.Text;

            return result;
        }

        private void OKClick(object sender, RoutedEventArgs e)
        {
            // Setting the result closes the dialog.
            DialogResult = true;
        }
    }
}
