/*
 * Code-behind for the settings list view. It binds to a ControlViewModel, forwards the selected
 * setting to the controller as the current object, and opens a shared context menu from each row's
 * button. It also hands off focus for the placeholder row at the end of the list. Leaving that
 * row's name box with text sets a flag. When focus then reaches that row's type selector, it is
 * redirected to the type selector of the row just before the placeholder, where a newly added
 * setting is appended. Dispose releases the view model's event handlers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Controls.SettingsControl.Models;
using Lanmeno.Beltaro.Sdk.UI.Controls;

namespace Lanmeno.IxnoTo.UI.Controls.SettingsControl;

/// <summary>
/// Interaction logic for SettingsControl.xaml
/// </summary>
internal partial class SettingsControl : UserControl, System.IDisposable
{
    #region Fields
    private readonly ControlViewModel viewModel;
    /// <summary>
    /// Recomputed on every name-box focus change; it is true only when the default row's name box
    /// has just lost focus while holding text.
    /// </summary>
    private bool leftDefaultFieldFilled;
    private readonly UIController controller;
    private UIItem selectedItem;
    #endregion

    #region Constructor
    public SettingsControl(UIController controller, SettingsControlDockContent dockContent)
    {
        this.viewModel = new ControlViewModel(controller);
        DataContext = viewModel;
        this.controller = controller;

        SettingsControlDockContent = dockContent;

        InitializeComponent();
    }
    #endregion

    #region Properties
    public SettingsControlDockContent SettingsControlDockContent { get; }
    #endregion

    #region Methods
    public void Dispose()
    {
        viewModel.Dispose();
    }

    public void SelectSetting(Setting setting)
    {
        // Layout is updated first so that a just-added setting can get a container; if no
        // container is generated, the list only scrolls to the setting and does not select it.
        this.SettingsListView.UpdateLayout();

        this.SettingsListView.ScrollIntoView(setting);

        var container = this.SettingsListView.ItemContainerGenerator.ContainerFromItem(setting) as ListBoxItem;
        if (container != null)
        {
            container.IsSelected = true;
            container.Focus();
        }
    }

    private void NameTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter commits the typed name to the binding at once; on the default row this assignment
        // creates the new setting.
        if (e.Key == Key.Enter)
        {
            (sender as TextBox).GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }

    private void TextBox_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var isKeyboardFocused = (bool)e.NewValue;
        leftDefaultFieldFilled = !isKeyboardFocused && this.IsFromDefaultItem((TextBox)sender) && !string.IsNullOrEmpty(((TextBox)sender).Text);
    }

    private bool IsFromDefaultItem(UIElement element)
    {
        // The last item is taken as the default row, matching the order in which the view model
        // builds its composite collection.
        var defaultItem = GetContainerForItemAtIndex(this.SettingsListView.Items.Count - 1);
        return defaultItem != null && defaultItem.IsAncestorOf(element);
    }

    private ListBoxItem GetContainerForItemAtIndex(int index)
    {
        return this.SettingsListView.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
    }

    private void TypeSelector_GotFocus(object sender, RoutedEventArgs e)
    {
        if (this.leftDefaultFieldFilled && this.IsFromDefaultItem((TypeReferenceSelector)sender))
        {
            // The redirect is queued at Input priority, so it runs after the current focus change
            // has been processed.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input,
                new System.Action(() =>
                {
                    // With fewer than two items there is no setting before the placeholder, so
                    // nothing is focused.
                    var typeItem = this.SettingsListView.Items.Count >= 2 ? GetContainerForItemAtIndex(this.SettingsListView.Items.Count - 2) : null;
                    if (typeItem != null)
                    {
                        var typeSelector = FindByName("TypeSelector", typeItem);
                        FocusManager.SetFocusedElement(element: typeSelector, value: typeSelector);
                    }
                }));

            this.leftDefaultFieldFilled = false;
        }
    }

    /// <summary>
    /// Breadth-first search of the visual tree, root included. It returns the first element with a
    /// matching Name, or null, and does not search below children that are not FrameworkElements.
    /// </summary>
    private static FrameworkElement FindByName(string name, FrameworkElement root)
    {
        var queue = new Queue<FrameworkElement>();
        queue.Enqueue(root);

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();

            if (current.Name == name)
            {
                return current;
            }

            var childCount = VisualTreeHelper.GetChildrenCount(current);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(current, i);

                if (child is FrameworkElement childElement)
                {
                    queue.Enqueue(childElement);
                }
            }
        }

        return null;
    }

    private void SettingsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selecting the placeholder row leaves selectedItem and the controller's current object
        // unchanged.
        if (this.SettingsListView.SelectedItem is Setting selectedSetting)
        {
            this.selectedItem = selectedSetting;
            this.controller.CurrentObject = selectedItem;
        }
    }

    private void SettingsListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (this.selectedItem != null && controller.CurrentObject == null)
        {
            // This can happen if currentObject has been null'ed because the focus last shifted
            // to a dockpanel and back again.
            controller.CurrentObject = this.selectedItem;

            // Marking the event handled stops the list from processing the right click any
            // further.
            e.Handled = true;
        }
    }

    private void Settings_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Any mouse press makes the control focusable and moves keyboard focus to it.
        this.Focusable = true;
        this.Focus();
    }

    /// <summary>
    /// Looked up anew on every access; FindResource throws if the key cannot be found.
    /// </summary>
    private ContextMenu ContextMenuResource => FindResource("SettingsListContextMenu") as ContextMenu;

    private void contextMenuButton_Click(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        // The clicked row becomes the selected item first, which also sets the controller's
        // current object when the row is a setting.
        this.SettingsListView.SelectedItem = btn.DataContext;

        ContextMenuResource.HorizontalOffset =
            ContextMenuService.GetHorizontalOffset(btn);
        ContextMenuResource.VerticalOffset =
            ContextMenuService.GetVerticalOffset(btn);
        ContextMenuResource.Placement =
            ContextMenuService.GetPlacement(btn);
        ContextMenuResource.PlacementTarget =
            ContextMenuService.GetPlacementTarget(btn);
        // The shared menu takes the button's own placement settings and a placement rectangle the
        // size of the button.
        ContextMenuResource.PlacementRectangle =
            new Rect(btn.RenderSize);

        ContextMenuResource.IsOpen = true;
        // Marked handled so the click is not routed any further.
        e.Handled = true;
    }
    #endregion
}
