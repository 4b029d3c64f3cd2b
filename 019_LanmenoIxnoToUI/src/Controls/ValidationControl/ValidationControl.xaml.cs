/*
 * Code-behind whose controller constructor loads the XAML through the parameterless one, rejects a
 * null controller, then binds a view model built from it; the parameterless constructor alone
 * leaves DataContext unset.
 */
using System;
using System.Windows.Controls;
using Lanmeno.IxnoTo.UI.Controls.ValidationControl.ViewModel;

namespace Lanmeno.IxnoTo.UI.Controls.ValidationControl
{
    /// <summary>
    /// Interaction logic for ValidationControl.xaml
    /// </summary>
    internal partial class ValidationControl : UserControl
    {
        public ValidationControl()
        {
            InitializeComponent();
        }

        public ValidationControl(MainViewController controller) : this()
        {
            ArgumentNullException.ThrowIfNull(controller, nameof(controller));

            DataContext = new ControlViewModel(controller);
        }
    }
}
