/*
 * Shows a validation view from its XAML layout and, when given the main view controller, binds it
 * to a view model built around that controller.
 */
using System;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Process.Controls.ValidationControl.ViewModel;

namespace Lanmeno.IxnoTo.Process.Controls.ValidationControl
{
    public partial class ValidationControl : UserControl
    {
        public ValidationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor loads the XAML before the data context is set.
        /// </summary>
        public ValidationControl(MainViewController controller) : this()
        {
            // A null controller is rejected before any view model is built.
            if (controller == null)
                throw new ArgumentNullException(nameof(controller));

            DataContext = new ControlViewModel(controller);
        }
    }
}
