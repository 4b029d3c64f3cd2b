using System.ComponentModel;
using System.Windows;
using Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor.Models;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor
{
    /// <summary>
    /// Interaction logic for ProcessParameterDialog.xaml: chooses no type, a specific type or
    /// custom fields for a process parameter or result.
    /// </summary>
    internal partial class ProcessParameterDialog : CustomWindow
    {
        protected override bool PersistLayout => true;

        private ProcessParameterDialog(PropertyViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The view model's Save command sets its DialogResult, which closes the window.
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Returns true when the user saved; the new type is then in the view model's
        /// UpdatedTypeReference.
        /// </summary>
        public static bool Display(PropertyViewModel viewModel, string title)
        {
            var dialog = new ProcessParameterDialog(viewModel)
            {
                Owner = Application.Current.MainWindow,
                Title = title
            };
            return dialog.ShowDialog() == true;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PropertyViewModel.DialogResult) && ((PropertyViewModel)sender).DialogResult == true)
                DialogResult = true;
        }
    }
}
