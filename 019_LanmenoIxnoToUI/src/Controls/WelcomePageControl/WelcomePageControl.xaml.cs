/*
 * Code-behind for the welcome page; the controller constructor loads the XAML through the
 * parameterless one, then binds a view model built from that controller.
 */
using System.Windows.Controls;
using Lanmeno.IxnoTo.UI.Controls.WelcomePageControl.ViewModel;

namespace Lanmeno.IxnoTo.UI.Controls.WelcomePageControl
{
    /// <summary>
    /// Interaction logic for WelcomePageControl.xaml
    /// </summary>
    internal partial class WelcomePageControl : UserControl
    {
        public WelcomePageControl()
        {
            InitializeComponent();
        }

        public WelcomePageControl(MainViewController controller) : this()
        {
            DataContext = new ControlViewModel(controller);
        }
    }
}
