/*
 * Builds the node tree that the option control shows, either from scoped data or from a list of
 * references. With scoped data, a system-variables node can be added first. Both public
 * constructors chain to the private one so that Children exists before nodes are added. Each
 * constructor then clears the selection on every node. AddOptionalItem puts an extra node at the
 * head of the list and clears the selection again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Lanmeno.IxnoTo.API.Controls.Common.Models.ExpressionItems;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Controls.ValueOptionControl
{
    /// <summary>
    /// ViewModel class for OptionControl.
    /// </summary>
    internal class ControlViewModel
    {
        /// <summary>
        /// Read-only flag checked by ClearSelectionIfNoValidItems; when true, the selection is left
        /// as it is.
        /// </summary>
        private readonly bool validItemSelected;
        /// <summary>
        /// Initializes an empty view model.
        /// </summary>
        private ControlViewModel()
        {
            validItemSelected = false;
            // Created here so that both public constructors can add to it through the this()
            // chain.
            Children = new ObservableCollection<NodeViewModel>();
        }

        /// <summary>
        /// Reinitializes the ViewModel from the scoped data.
        /// </summary>
        public ControlViewModel(
            UIController controller,
            ScopedData scopedData = null,
            bool displaySystemVariables = true,
            Property editedProperty = null) : this()
        {
            // The controller is used only inside this branch, so a null controller is accepted
            // when scopedData is null and the tree stays empty.
            if (scopedData != null)
            {
                // When shown, the system-variables node is added before the scoped nodes, so it is
                // listed first.
                if (displaySystemVariables)
                    Children.Add(NodeViewModel.Create(scopedData.SysVariables, controller.ComponentManager));

                foreach (var child in NodeViewModel.CreateAll(scopedData, controller.ComponentManager, editedProperty))
                {
                    Children.Add(child);
                }
            }

            // Runs after all nodes have been added, so every new node starts unselected.
            ClearSelectionIfNoValidItems();
        }

        /// <summary>
        /// Reinitializes the ViewModel from the provided references.
        /// </summary>
        public ControlViewModel(UIController controller, IEnumerable<IReference> references, Property editedProperty = null)
            : this()
        {
            foreach (var child in NodeViewModel.CreateAll(references, controller.ComponentManager, editedProperty))
            {
                Children.Add(child);
            }

            ClearSelectionIfNoValidItems();
        }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public ObservableCollection<NodeViewModel> Children { get; private set; }

        /// <summary>
        /// Inserts an optional item at the head of the list.
        /// </summary>
        public void AddOptionalItem(object item, ControlTemplate icon, UIController controller)
        {
            // Index 0 puts the optional item ahead of any system-variables or scoped nodes.
            Children.Insert(0, NodeViewModel.Create(item, icon, controller.ComponentManager));
            ClearSelectionIfNoValidItems();
        }
        private void ClearSelectionIfNoValidItems()
        {
            if (validItemSelected)
                return;

            foreach (var child in Children)
            {
                ClearSelectionRecursive(child);
            }
        }
        /// <summary>
        /// Depth-first: clears this node, then each child's subtree in turn.
        /// </summary>
        private static void ClearSelectionRecursive(NodeViewModel model)
        {
            model.IsSelected = false;
            foreach (var child in model.Children)
            {
                ClearSelectionRecursive(child);
            }
        }
    }
}
