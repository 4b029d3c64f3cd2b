using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.Beltaro.Domain;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems;
using Lanmeno.Beltaro.Sdk.UI.Controls;

namespace Lanmeno.IxnoTo.Api.Controls.VariablesSelector
{
    /// <summary>
    /// Interaction logic for VariablesSelector.xaml
    /// </summary>
    public partial class VariablesSelector : UserControl
    {
        /// <summary>
        /// Contains only the tree view; the drag and drop behaviour is provided by
        /// VariablesViewModel.
        /// </summary>
        public VariablesSelector()
        {
            InitializeComponent();
        }
    }
}
