using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Controls.TypeOptionControl.ViewModel;
using Lanmeno.IxnoTo.Api.Helpers;
using static Lanmeno.Beltaro.Sdk.UI.Controls.TypeReferenceSelector;

namespace Lanmeno.IxnoTo.Api.Controls.TypeOptionControl;

/// <summary>
/// Interaction logic for TypeOptionControl.xaml
/// </summary>
public partial class TypeOptionControl
{
    internal const string NoneValue = "None";
    /// <summary>
    /// CloseControl starts false here. Nothing in this class sets it back to false once it becomes
    /// true.
    /// </summary>
    public static readonly DependencyProperty closeControlProperty =
        DependencyProperty.Register("CloseControl", typeof(bool), typeof(TypeOptionControl), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Initializes a new instance of the <see cref="TypeOptionControl"/> class.
    /// </summary>
    public TypeOptionControl()
    {
        InitializeComponent();
        AutoClose = false;
        SelectedItem = null;
        SelectedValue = string.Empty;
        // EmptyControlViewModel is not a ControlViewModel, so searches and the first-child lookup
        // return null until ShowValues runs. FocusControl then focuses the tree itself.
        DataContext = new EmptyControlViewModel();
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
    /// Gets or sets the selected item from the control. This represents a type but
    /// may not be a valid type.
    /// </summary>
    public object? SelectedItem { get; set; }

    /// <summary>
    /// Gets or sets the selected value of the control.
    /// </summary>
    public string SelectedValue { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the control should close after it has selected an item.
    /// </summary>
    public bool AutoClose { get; set; }

    /// <summary>
    /// Populates the list types from the given values.
    /// </summary>
    public void ShowValues(UIController controller,
                    bool includeDefault,
                    bool includeBuiltInListTypes,
                    bool includeCustomTypes,
                    DisplayOption includeBuiltInCompiledTypes,
                    string compiledTypes,
                    bool includePluginTypes) => DataContext = new ControlViewModel(controller, includeDefault, includeBuiltInListTypes, includeCustomTypes, includeBuiltInCompiledTypes, compiledTypes, includePluginTypes);

    /// <summary>
    /// Focuses the selected item or the first option in control.
    /// </summary>
    /// <param name="fullName"></param>
    public void FocusControl(string fullName)
    {
        // A matched node is selected and written to SelectedItem and SelectedValue, but
        // CloseControl is not touched.
        var item = TryFindNodeFromName(fullName);
        if (item != null)
        {
            // expand the item
            item.IsExpanded = true;
            // select the item
            SetSelectedProperties(item);
        }
        else
        {
            // select the first item in the top level
            item = GetFirstChild();
        }

        // focus the item
        TreeViewItem? container = null;
        if (item != null)
        {
            container = TreeViewHelpers.GetItemContainer(optionTreeView, item);
        }

        if (container != null)
        {
            // focus the item if found
            container.Focus();
            Keyboard.Focus(container);
        }
        else
        {
            // else focus the control
            optionTreeView.Focus();
            Keyboard.Focus(optionTreeView);
        }
    }

    private SimpleNodeViewModel? GetFirstChild()
    {
        if (DataContext is ControlViewModel viewModel)
            return viewModel.Children.OfType<SimpleNodeViewModel>().FirstOrDefault();

        return null;
    }

    private SimpleNodeViewModel? TryFindNodeFromName(string fullName)
    {
        if (DataContext is ControlViewModel viewModel)
            return FindNode(viewModel.Children, fullName);

        return null;
    }

    private void MouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
    {
        SetSelectedPropertiesAndClose();
    }

    /// <summary>
    /// Key released in the tree view
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void KeyUpHandler(object sender, KeyEventArgs e)
    {
        // Unlike ValueOptionControl, Space also commits the selection here.
        if (e.Key == Key.Return || e.Key == Key.Space)
        {
            SetSelectedPropertiesAndClose();
            return;
        }
        // The auto close behaviour ensures the selection is set on the control. 
        // When not in auto close mode, the user will have had to double click to set the selection,
        // in this case only set the CloseControl property.
        if (e.Key == Key.Escape && !AutoClose)
            CloseControl = true;
    }

    /// <summary>
    /// If a node is selected, sets the selected properties, then if the control should automatically close 
    /// setting correct value for CloseControl.
    /// </summary>
    private void SetSelectedPropertiesAndClose()
    {
        // Cast the SelectedItem to a SimpleNodeViewModel
        if (optionTreeView.SelectedItem is not SimpleNodeViewModel selectedItem) return;

        SetSelectedProperties(selectedItem);
        // With AutoClose off, a selection is recorded but the control stays open.
        if (AutoClose)
            CloseControl = true;
    }

    private void SetSelectedProperties(SimpleNodeViewModel node)
    {
        // IsSelected is bound two-way, so this moves the tree's own selection too.
        node.IsSelected = true;
        SelectedItem = node.Tag;
        // SelectedValue holds the display name, while lookups in FindNode match on FullName.
        SelectedValue = node.DisplayName;
    }

    private static SimpleNodeViewModel? FindNode(IEnumerable<NodeViewModel> nodes, string fullName)
    {
        foreach (var node in nodes)
        {
            // Folders never match themselves; only simple nodes can be returned. The search is
            // depth-first and the first match wins.
            if (node is ComplexNodeViewModel complexNode)
            {
                // check it's children
                var item = FindNode(complexNode.Children, fullName);
                if (item != null)
                    return item;
            }
            else if (node is SimpleNodeViewModel simpleNode)
            {
                // check this item
                if (simpleNode.FullName == fullName)
                    return simpleNode;
            }
        }

        return null;
    }
}
