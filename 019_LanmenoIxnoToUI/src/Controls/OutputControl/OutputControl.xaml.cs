/*
 * Builds the output panel and sets its data context to a ControlViewModel wrapping the given
 * controller.
 */
using System.Windows.Controls;
using Lanmeno.IxnoTo.UI.Controls.OutputControl.ViewModel;

namespace Lanmeno.IxnoTo.UI.Controls.OutputControl
{
    /// <summary>
    /// Interaction logic for OutputControl.xaml
    /// </summary>
    partial class OutputControl : UserControl
    {
        public OutputControl(MainViewController controller)
        {
            // A null controller is rejected before any XAML loads or a view model is created.
            ArgumentNullException.ThrowIfNull(controller, nameof(controller));
            this.InitializeComponent();
            DataContext = new ControlViewModel(controller);
        }
    }
}
