using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.Beltaro.Domain;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems;
using Lanmeno.IxnoTo.Api.Controls.VariablesSelector.Models;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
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

        /// <summary>
        /// Made for the SDK's VariablesSelector of a plugin designer: shows the data in scope of
        /// the designer context, which for the designer's functions and services is a domain
        /// context.
        /// </summary>
        public VariablesSelector(IDesignerContext designerContext, UIController controller) : this()
        {
            var scopedData = (designerContext as Lanmeno.Beltaro.Domain.Contexts.Context)?.GetScopedData();
            if (scopedData != null)
                DataContext = new VariablesViewModel(scopedData, controller);
        }
    }
}
