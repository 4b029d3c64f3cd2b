using System.Windows.Controls;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.UI.Controls.PluginControl.ViewModel;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl
{
    /// <summary>
    /// The plugins of the solution with their functions, services and types, which the user drags
    /// onto processes and the solution tree.
    /// </summary>
    internal partial class PluginControl : UserControl
    {
        public PluginControl(UIController controller)
        {
            InitializeComponent();
            DataContext = new ControlViewModel(controller);
        }
    }
}
