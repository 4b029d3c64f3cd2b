/*
 * Builds the root nodes of the variables tree from a ScopedData: one node for each entry that
 * NodeViewModel.CreateAll yields, a node for the system variables when there are any, and an
 * expression item placed first. It also acts as the drag source for the tree, letting only some
 * nodes be dragged; the other drag-drop callbacks do nothing.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Lanmeno.Beltaro.Domain;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems;
using Lanmeno.Beltaro.Sdk.UI.Controls;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.Api.Controls.VariablesSelector.Models
{
    internal class VariablesViewModel : IDragSource
    {
        public VariablesViewModel(ScopedData scopedData, UIController controller)
        {
            Children = new ObservableCollection<NodeViewModel>();
            foreach (var node in NodeViewModel.CreateAll(scopedData, controller.PluginManager)) Children.Add(node);

            // The system variables node is added only when there is at least one system variable,
            // so an empty scope shows no such node.
            if (scopedData.SysVariables.Any())
                Children.Add(NodeViewModel.Create(scopedData.SysVariables, controller.PluginManager));

            AddExpressionItem(controller);
        }

        public ObservableCollection<NodeViewModel> Children { get; private set; }

        private void AddExpressionItem(UIController controller)
        {
            var expressionItem = NodeViewModel.Create("Expression", IconManager.GetIcon(AppIcon.VariablesExpression), Sdk.UI.Controls.VariablesSelector.ExpressionEditorText, controller.PluginManager);
            // Inserting at index 0 puts the expression item above every node added in the
            // constructor, and StartDrag relies on this through Children[0].
            Children.Insert(0, expressionItem);
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.VisualSourceItem is TreeViewItem treeViewItem && treeViewItem.DataContext is SimpleNodeViewModel node)
            {
                // Only the expression item or a node whose Tag is a string may be dragged; any
                // other node returns with the drag data left unset.
                if (Children[0] != node && !(node.Tag is string))
                    return;

                dragInfo.Data = node.Tag;
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
            }
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return true;
        }

        public void Dropped(IDropInfo dropInfo) { }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo) { }

        public void DragCancelled() { }

        public bool TryCatchOccurredException(Exception exception)
        {
            return true;
        }
    }
}
