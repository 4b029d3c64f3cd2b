using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Controls.ValueOptionControl;

/// <summary>
/// Interaction logic for ValueOptionControl.xaml
/// </summary>
public partial class ValueOptionControl
{
    /// <summary>
    /// CloseControl is read and written through this field as a bool.
    /// </summary>
    public static readonly DependencyProperty closeControlProperty =
        DependencyProperty.Register("CloseControl", typeof(bool), typeof(ValueOptionControl), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty treeViewStyleProperty =
        DependencyProperty.Register("TreeViewStyle", typeof(Style), typeof(ValueOptionControl), new FrameworkPropertyMetadata(new Style(typeof(TreeView))));

    private object selectedItem;

    /// <summary>
    /// Initializes a new instance of the <see cref="ValueOptionControl"/> class.
    /// </summary>
    public ValueOptionControl()
    {
        InitializeComponent();
        selectedItem = null;
        AutoClose = false;
        // The constructor installs an empty view model, so the methods that cast DataContext work
        // before ShowValues is called.
        DataContext = new ControlViewModel();
        // CloseControl starts true here, while TypeOptionControl starts it false.
        CloseControl = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the option control should close after selecting a value or expression.
    /// </summary>
    public bool CloseControl
    {
        get => (bool)GetValue(closeControlProperty);
        set => SetValue(closeControlProperty, value);
    }

    /// <summary>
    /// Gets or sets the style of this tree view.
    /// </summary>
    public Style TreeViewStyle
    {
        get => (Style)GetValue(treeViewStyleProperty);
        set => SetValue(treeViewStyleProperty, value);
    }

    /// <summary>
    /// Gets or sets the selected item from the control, when autoclose is true.
    /// This represents either an inputreference or an expression.
    /// </summary>
        public object SelectedItem
        {
            // This setter writes the field and then recomputes CloseControl on every assignment.
            get => selectedItem;
            set
            {
                selectedItem = value;
                // CloseControl becomes true only when AutoClose is on and the value is non-null.
                // Any assignment with AutoClose off, or a null value, sets it back to false.
                CloseControl = AutoClose && selectedItem != null;
            }
        }

    /// <summary>
    /// Gets or sets a value indicating whether the control should close after it has selected an item.
    /// </summary>
    public bool AutoClose { get; set; }

    /// <summary>
    /// Populates the list options from the given values.
    /// </summary>
        public void ShowValues(UIController controller, ScopedData scopedData, bool displaySystemVariables = true, Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties.IDesignerProperty editedProperty = null) =>
            DataContext = new ControlViewModel(controller, scopedData, displaySystemVariables, editedProperty);

    public void ShowValues(UIController controller, ScopedData scopedData, bool displaySystemVariables, Func<IReference, bool> referenceSelector) =>
        DataContext = new ControlViewModel(controller, scopedData, displaySystemVariables, referenceSelector);

    public void AddOptionalItem(object item, ControlTemplate icon, UIController controller)
    {
        var view = DataContext as ControlViewModel;
        // Reached only if DataContext was replaced by something other than a ControlViewModel,
        // since the constructor always sets one.
        if (view == null)
            throw new Exception("ViewModel has not been initialized.");

        view.AddOptionalItem(item, icon, controller);
    }

    /// <summary>
    /// Focuses the selected item or the first item in control.
    /// </summary>
    /// <param name="displayName"></param>
    public void FocusControl(string displayName)
    {
        // A null or empty name, or no match, falls through to the first top-level item. That
        // fallback item is focused but not selected.
        var item = TryFindNodeFromName(displayName);
        if (item != null)
        {
            // select the item
            item.IsSelected = true;

            // expand parent
            if (item.Parent != null)
                item.Parent.IsExpanded = true;
        }
        else
        {
            // select the first item in the top level
            item = GetFirstChild();
        }

        // focus the item
        TreeViewItem? container = null;
        // The parent is expanded above so that a container for a nested match can exist. If no
        // container is found, focus goes to the tree itself.
        if (item != null)
        {
            container = TreeViewHelpers.GetItemContainer(optionTreeView, item);
        }

        if (container != null)
        {
            // focus the item if found
            container.Focus();
            // Keyboard focus on the item is what lets KeyUpHandler receive Return and Escape
            // straight away.
            Keyboard.Focus(container);
        }
        else
        {
            // else focus the control
            optionTreeView.Focus();
            Keyboard.Focus(optionTreeView);
        }
    }

    /// <summary>
    /// Capture the mouse up event and check if it is a node view model
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void MouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
    {
        // The tree's current selection is used rather than the sender, so the clicked row must
        // already be selected through the IsSelected binding.
        SetSelectedItemFromNode();
    }

    internal PropertyEditorEntry? GetPropertyEditorEntry()
    {
        var view = DataContext as ControlViewModel;
        if (view == null)
            throw new Exception("ViewModel has not been initialized.");

        // Only top-level items are searched, and the first one whose Tag is a PropertyEditorEntry
        // wins. Null means none has one.
        var item = view.Items.FirstOrDefault(x => x.Tag is PropertyEditorEntry);
        if (item != null)
        {
            return item.Tag as PropertyEditorEntry;
        }

        return null;
    }

        /// <summary>
        ///   Expands all items to the specified level.
        /// </summary>
        /// <param name="maximumLevel"> </param>
        public void ExpandItems(int maximumLevel)
        {
            // This is a direct cast, so a DataContext of another type throws InvalidCastException
            // here instead of the explicit exception used elsewhere.
            foreach (var control in ((ControlViewModel) DataContext).Items)
            {
                ExpandItem(control, maximumLevel);
            }
        }

        /// <summary>
        /// Key released in the tree view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyUpHandler(object sender, KeyEventArgs e)
        {
            // KeyUp bubbles through nested TreeViewItems, so this can run once per ancestor
            // container. Each run assigns the same Tag from the tree's selection.
            if (e.Key == Key.Return)
            {
                SetSelectedItemFromNode();
                return;
            }
            // The auto close behaviour ensures the selection is set on the control. 
            // When not in auto close mode, the user will have had to double click to set the selection,
            // in this case only set the CloseControl property.
            if (e.Key == Key.Escape && !AutoClose)
                CloseControl = true;
        }

        /// <summary>
        /// Get the first child in the item source
        /// </summary>
        /// <returns></returns>
        private NodeViewModel? GetFirstChild()
        {
            var view = DataContext as ControlViewModel;
            if (view == null)
                return null;

            return view.Items.FirstOrDefault();
        }

        /// <summary>
        ///   Expands a specific item to the specified depth.
        /// </summary>
        /// <param name="node"> </param>
        /// <param name="maximumLevel"> </param>
        private void ExpandItem(NodeViewModel node, int maximumLevel)
        {
            // A level of 1 expands only the top-level items, and 0 or less expands nothing. Only
            // children that already exist are visited, and lazy children are not loaded here.
            if (maximumLevel <= 0)
                return;

            node.IsExpanded = true;

            foreach (var child in node.Children)
                ExpandItem(child, maximumLevel - 1);
        }

        /// <summary>
        /// If a node is selected, sets the selected item to the value of the node.
        /// This triggers the closing of the value option control with a selection value.
        /// </summary>
        private void SetSelectedItemFromNode()
        {
            // A selected node with a null Tag sets SelectedItem to null, which leaves CloseControl
            // false.
            if (optionTreeView.SelectedItem is not NodeViewModel selectedItem) return;
            SelectedItem = selectedItem.Tag;
        }

        /// <summary>
        /// Try to find a node with the given display name. Each node will setup its children if required when searching 
        /// as child nodes are all lazily loaded.
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        private NodeViewModel? TryFindNodeFromName(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
                return null;

            var view = DataContext as ControlViewModel;
            if (view == null)
                return null;

            return FindNode(view.Items, displayName);
        }

        /// <summary>
        /// Find a specific node item
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="displayName"></param>
        /// <returns></returns>
        private static NodeViewModel? FindNode(IEnumerable<NodeViewModel> nodes, string displayName)
        {
            foreach (var node in nodes)
            {
                // The search is depth-first in item order, and the first match wins.
                if (node is ComplexNodeViewModel complexNode)
                {
                    // check parent 
                    if (complexNode.QualifiedName == displayName)
                        return complexNode;

                    // load the children if the name partially matches
                    // this is required because children are lazily loaded
                    if (!complexNode.Children.Any() && displayName.StartsWith(complexNode.QualifiedName))
                        complexNode.LoadChildren(null);

                    // check it's children
                    var item = FindNode(complexNode.Children, displayName);
                    if (item != null)
                        return item;
                }
                else if (node is SimpleNodeViewModel simpleNode)
                {
                    // check this item
                    if ((simpleNode.QualifiedName ?? simpleNode.Text) == displayName)
                        return simpleNode;
                }
            }

            return null;
        }
}
