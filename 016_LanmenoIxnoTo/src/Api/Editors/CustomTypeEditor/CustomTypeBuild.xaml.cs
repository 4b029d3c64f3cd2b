using System.Windows;
using Lanmeno.IxnoTo.Api.Editors.CustomTypeEditor.Models;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.Api.Editors.CustomTypeEditor
{
    /// <summary>
    /// Interaction logic for CustomTypeBuild.xaml: edits the fields of a custom type.
    /// </summary>
    public partial class CustomTypeBuild : CustomWindow
    {
        protected override bool PersistLayout => true;

        private CustomTypeBuild(CustomTypeViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Shows the editor as a dialog; without a title the custom type's name is shown.
        /// </summary>
        public static void Display(CustomTypeViewModel viewModel, string title)
        {
            var editor = new CustomTypeBuild(viewModel)
            {
                Owner = Application.Current.MainWindow,
                Title = title ?? viewModel.CustomType.Name
            };
            editor.ShowDialog();
        }
    }
}
