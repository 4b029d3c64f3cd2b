using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.UI.Helpers;
using Lanmeno.IxnoTo.API.Controls.Common.Models.ExpressionItems;
using Lanmeno.IxnoTo.API.Controls.ValueOptionControl;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Controls.ValueOptionControl
{
    public partial class ValueOptionControl : UserControl
    {
        public static readonly DependencyProperty closeControlProperty = DependencyProperty.Register(
            nameof(CloseControl), typeof(bool), typeof(ValueOptionControl));

        /// <summary>
        /// WPF shares this one default Style instance among every ValueOptionControl that does not
        /// set TreeViewStyle.
        /// </summary>
        public static readonly DependencyProperty treeViewStyleProperty =
            DependencyProperty.Register(nameof(TreeViewStyle), typeof(Style), typeof(ValueOptionControl),
                new FrameworkPropertyMetadata(new Style(typeof(TreeView))));

        private object selectedItem;

        public ValueOptionControl()
        {
            InitializeComponent();

            selectedItem = null;
            AutoClose = false;
            // An empty model lets AddOptionalItem, GetPropertyEditorEntry and ExpandItems run
            // before ShowValues; the null controller works only because no scoped data is passed.
            DataContext = new ControlViewModel(null, null, false, null);
            // Within this class CloseControl becomes false only through the SelectedItem setter.
            CloseControl = true;
        }

        public bool CloseControl
        {
            get => (bool) GetValue(closeControlProperty);
            set => SetValue(closeControlProperty, value);
        }

        public Style TreeViewStyle
        {
            get => (Style) GetValue(treeViewStyleProperty);
            set => SetValue(treeViewStyleProperty, value);
        }

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                // Every assignment rewrites CloseControl: it is true only with AutoClose on and a
                // non-null item, so with AutoClose off even a valid item sets it false.
                CloseControl = AutoClose && selectedItem != null;
            }
        }

        /// <summary>
        /// Indicates whether or not the popup should close when the ESC key is pressed or an item is selected.
        /// </summary>
        public bool AutoClose { get; set; }

        /// <summary>
        /// Reinitializes the ValueOptionControl from the scoped data.
        /// </summary>
        public void ShowValues(
            UIController controller,
            ScopedData scopedData,
            bool displaySystemVariables = true,
            Property editedProperty = null)
        {
            // Replaces the whole model, dropping optional items, expansion and selection, so
            // AddOptionalItem has to follow ShowValues.
            DataContext = new ControlViewModel(controller, scopedData, displaySystemVariables, editedProperty);
        }

        /// <summary>
        /// Reinitializes the ValueOptionControl from the provided references.
        /// </summary>
        public void ShowValues(UIController controller, IEnumerable<IReference> references,
            Property editedProperty = null)
        {
            DataContext = new ControlViewModel(controller, references, editedProperty);
        }

        /// <summary>
        /// Adds an optional item to the list to be displayed at the head of the list.
        /// </summary>
        public void AddOptionalItem(object item, ControlTemplate icon, UIController controller)
        {
            var viewModel = DataContext as ControlViewModel;
            if (viewModel == null)
            {
                throw new Exception("ViewModel has not been initialized.");
            }

            viewModel.AddOptionalItem(item, icon, controller);
        }

        /// <summary>
        /// Simulates selecting the item with the supplied display name and giving it keyboard focus.
        /// </summary>
        /// <param name="displayName">The display name of the item to focus; if not found then the first item in the treeview is focused.</param>
        public void FocusControl(string displayName)
        {
            var node = TryFindNodeFromName(displayName);
            if (node != null)
            {
                // Only the immediate parent is expanded; higher ancestors keep their current
                // state.
                node.IsSelected = true;
                if (node.Parent != null)
                    node.Parent.IsExpanded = true;
            }
            else
            {
                // The fallback node is focused but not selected.
                node = GetFirstChild();
            }

            TreeViewItem treeViewItem = null;
            if (node != null)
            {
                treeViewItem = TreeViewHelpers.GetItemContainer(optionTreeView, node);
            }

            // When no container is found, the tree itself takes focus instead.
            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                Keyboard.Focus(treeViewItem);
            }
            else
            {
                optionTreeView.Focus();
                Keyboard.Focus(optionTreeView);
            }
        }


        /// <summary>
        /// Handles the mouse up event on items in the treeview. 
        /// </summary>
        public void MouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
        {
            // The event bubbles through every ancestor TreeViewItem, so this may run several times
            // per click; it reads the tree's SelectedItem rather than the sender, so each run
            // stores the same value.
            SetSelectedItemFromNode();
        }

        internal PropertyEditorEntry GetPropertyEditorEntry()
        {
            var viewModel = DataContext as ControlViewModel;
            if (viewModel == null)
            {
                throw new Exception("ViewModel has not been initialized.");
            }

            // Only top-level nodes are searched, and the first whose Tag is a PropertyEditorEntry
            // wins.
            var propertyEditorEntryNode =
                viewModel.Children.FirstOrDefault(x => (x.Tag is PropertyEditorEntry) == true);
            if (propertyEditorEntryNode != null)
            {
                return propertyEditorEntryNode.Tag as PropertyEditorEntry;
            }

            return null;
        }

        /// <summary>
        /// Expands all items at the top level and explicitly recursively until a given level has been reached.
        /// </summary>
        public void ExpandItems(int maximumLevel)
        {
            // A direct cast, so this throws if DataContext is null or not a ControlViewModel.
            foreach (var node in ((ControlViewModel) DataContext).Children)
            {
                ExpandItem(node, maximumLevel);
            }
        }

        #region Private methods

        private void KeyUpHandler(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    SetSelectedItemFromNode();
                    break;

                case Key.Escape:
                    // Escape closes only with AutoClose on and leaves SelectedItem untouched.
                    if (AutoClose == true)
                    {
                        CloseControl = true;
                    }

                    break;
            }
        }

        private NodeViewModel GetFirstChild()
        {
            var viewModel = DataContext as ControlViewModel;
            if (viewModel == null)
            {
                return null;
            }

            return viewModel.Children.FirstOrDefault();
        }

        private void ExpandItem(NodeViewModel node, int maximumLevel)
        {
            // Levels count from the top: 1 expands only top-level nodes, 2 expands their children
            // as well, and 0 or less expands nothing.
            if (maximumLevel <= 0)
            {
                return;
            }

            node.IsExpanded = true;
            foreach (var subNode in node.Children)
            {
                ExpandItem(subNode, maximumLevel - 1);
            }
        }

        private void SetSelectedItemFromNode()
        {
            var node = optionTreeView.SelectedItem as NodeViewModel;
            if (node == null)
            {
                return;
            }

            // The Tag is exposed, not the node; a null Tag still goes through the setter and sets
            // CloseControl false.
            SelectedItem = node.Tag;
        }

        /// <summary>
        /// Tries to find a node in this tree that has the given display name and returns it; if no such node is found returns null.
        /// </summary>
        private NodeViewModel TryFindNodeFromName(string displayName)
        {
            // Null or empty names find nothing, so FocusControl falls back to the first top-level
            // node.
            if (string.IsNullOrEmpty(displayName))
                return null;

            var model = DataContext as ControlViewModel;
            if (model == null)
                return null;

            NodeViewModel node = null;
            var setSelectedNode = new Action<NodeViewModel>(n => node = n);
            FindNode(model.Children, displayName, setSelectedNode);
            return node;
        }

        private static void FindNode(IEnumerable<NodeViewModel> nodes, string displayName, Action<NodeViewModel> setSelectedNode)
        {
            foreach (var node in nodes)
            {
                var complexNode = node as ComplexNodeViewModel;
                if (complexNode != null)
                {
                    if (complexNode.QualifiedName == displayName)
                    {
                        setSelectedNode?.Invoke(complexNode);
                        return; // Node found; no need to try to find child nodes.
                    }

                    // Children load only on a prefix hit: QualifiedName "Order" loads for
                    // "Order.Id" and also for "OrderLine", while other unloaded branches stay
                    // unloaded.
                    if (!complexNode.Children.Any() && displayName.StartsWith(complexNode.QualifiedName))
                    {
                        // The node has child nodes, but they have not been loaded yet.  Load them and see if we find a node while loading the children.
                        complexNode.LoadChildren();
                    }

                    // A return inside this call ends only that level, and this loop goes on with
                    // the siblings, so a later match overwrites an earlier one.
                    FindNode(complexNode.Children, displayName, setSelectedNode);
                }
                else
                {
                    // Nodes that are neither complex nor simple are skipped together with their
                    // children.
                    var simpleNode = node as SimpleNodeViewModel;
                    if (simpleNode != null)
                    {
                        // A simple node without a qualified name is matched by its visible Text;
                        // children of simple nodes are never searched.
                        if (simpleNode.QualifiedName == displayName || (simpleNode.QualifiedName == null && simpleNode.Text == displayName))
                        {
                            setSelectedNode?.Invoke(simpleNode);
                            return; // Node found; no need to try to find child nodes.
                        }
                    }
                }
            }
        }
        #endregion
    }
}
