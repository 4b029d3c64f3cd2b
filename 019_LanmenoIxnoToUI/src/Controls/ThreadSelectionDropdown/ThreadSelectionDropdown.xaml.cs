/*
 * Code-behind that binds the dropdown to a view model built from the main view controller, and
 * notifies that view model whenever the combo box list opens.
 */
using System;
using System.Windows.Controls;
using Lanmeno.IxnoTo.UI.Controls.ThreadSelectionDropdown.ViewModel;

namespace Lanmeno.IxnoTo.UI.Controls.ThreadSelectionDropdown
{
    /// <summary>
    /// Interaction logic for ThreadSelectionDropdown.xaml
    /// </summary>
    internal partial class ThreadSelectionDropdown : UserControl
    {
        ControlViewModel viewModel;

        public ThreadSelectionDropdown()
        {
            InitializeComponent();
        }

        public void SetMainViewController(MainViewController mainViewController)
        {
            DataContext = viewModel = new ControlViewModel(mainViewController);
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // SetMainViewController must have run first, because viewModel is only assigned there.
            viewModel.SetDidSeeChanges();
        }
    }
}
