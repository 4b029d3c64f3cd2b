using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    /// <summary>
    /// Attaches a hover flag to tree-view items that is true only for the innermost item under the
    /// mouse, unlike IsMouseOver, which is true for every ancestor too.
    /// </summary>
    public static class TreeViewHelpers
    {
        /// <summary>
        /// The one item that currently reports the hover flag, or null when none does; the coerce
        /// callback compares against it.
        /// </summary>
        private static TreeViewItem _currentItem = null;
        /// <summary>
        /// Read-only and driven by the coerce callback, so the value is recomputed whenever the
        /// property is invalidated; callers cannot set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsMouseDirectlyOverItemKey = DependencyProperty.RegisterAttachedReadOnly("IsMouseDirectlyOverItem", typeof(bool), typeof(TreeViewHelpers), new FrameworkPropertyMetadata(null, CalculateIsMouseDirectlyOverItem));
        public static readonly DependencyProperty IsMouseDirectlyOverItemProperty = IsMouseDirectlyOverItemKey.DependencyProperty;
        /// <summary>
        /// Bubbles up from the element under the mouse, so the first TreeViewItem on the way up,
        /// the innermost one, handles it and stops it.
        /// </summary>
        private static readonly RoutedEvent UpdateOverItemEvent = EventManager.RegisterRoutedEvent("UpdateOverItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeViewHelpers));

        /// <summary>
        /// Finds the item container associated with the provided data item.
        /// </summary>
        /// <param name="treeView">The tree-view to search.</param>
        /// <param name="item">The data item to find.</param>
        /// <returns>The item container, or null if no item container exists for the tree-view.</returns>
        public static TreeViewItem GetItemContainer(this TreeView treeView, object item)
        {
            // Find the container
            var container = GetItemContainerRecursive(treeView, item);

            // The container might not have been generated yet
            if (container != null)
                return container;

            // Expanded trees sometimes have not updated their layout when they report the item container is null. Updating the layout forces new containers to be generated.
            treeView.UpdateLayout();

            // Search again
            return GetItemContainerRecursive(treeView, item);
        }

        /// <summary>
        /// Forces the update of the perceived size of all items in the provided tree-view.
        /// </summary>
        /// <param name="treeView">The tree-view to update.</param>
        public static void RefreshLayout(this TreeView treeView)
        {
            // Update the layout for all child tree-view items
            PropagateLayoutUpdate(treeView, new Stack<bool>());
        }

        /// <summary>
        /// Depth-first search over containers that already exist; collapsed or virtualized branches
        /// with no containers are never visited.
        /// </summary>
        private static TreeViewItem GetItemContainerRecursive(ItemsControl itemsControl, object item)
        {
            // Check this level
            var result = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (result != null)
                return result;

            // Check all children
            for (var i = 0; i < itemsControl.Items.Count; i++)
            {
                var child = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (child != null)
                {
                    result = GetItemContainerRecursive(child, item);
                    if (result != null)
                        return result;
                }
            }

            // Item was not found in the tree
            return null;
        }

        /// <summary>
        /// Expands every item temporarily so its containers are created and measured, then restores
        /// the expanded state on the way back up.
        /// </summary>
        private static void PropagateLayoutUpdate(ItemsControl itemsControl, Stack<bool> stack)
        {
            // Update the contents of all children
            for (var i = 0; i < itemsControl.Items.Count; i++)
            {
                // A null container means the item has not been generated yet, so that branch is
                // skipped.
                if (itemsControl.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem child)
                {
                    // It is necessary to store the child expanded state, because 
                    // it may be reset when reparenting the itm with the materializer
                    stack.Push(child.IsExpanded);

                    // The item may not have been created yet
                    if (!child.IsExpanded)
                    {
                        // Expansion is optimized for performance reasons, and 
                        // does not necessarily create the items that make up the rendered bounds.
                        child.IsExpanded = true;
                        // Forces container generation right away, so the recursive call below can
                        // find the children.
                        child.UpdateLayout();
                    }

                    // Update the children
                    PropagateLayoutUpdate(child, stack);

                    // Restore the original expanded state
                    child.IsExpanded = stack.Pop();
                }
            }
        }

        /// <summary>
        /// Gets the value of the IsMouseDirectlyOverItem attached property from the provided <see cref="DependencyObject"/>.
        /// </summary>
        /// <param name="obj">The dependency object from which the property value is read.</param>
        /// <returns>The value of the IsMouseDirectlyOverItem attached property.</returns>
        public static bool GetIsMouseDirectlyOverItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseDirectlyOverItemProperty);
        }

        // This method is invoked whenever the dependency properties are re-evaluated
        private static object CalculateIsMouseDirectlyOverItem(DependencyObject item, object value)
        {
            // Coerces any stored value away, so the flag always reflects the tracked item.
            return item == _currentItem;
        }

        /// <summary>
        /// The handlers are registered with handledEventsToo set to true, so the flag stays correct
        /// even when another handler has already handled the mouse events.
        /// </summary>
        static TreeViewHelpers()
        {
            // Register additional class handlers
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseEnterEvent, new MouseEventHandler(OnMouseTransition), true);
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseLeaveEvent, new MouseEventHandler(OnMouseTransition), true);
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UpdateOverItemEvent, new RoutedEventHandler(OnUpdateOverItem));
        }

        // This method is invoked when the UpdateOverItemEvent is handled 
        private static void OnUpdateOverItem(object sender, RoutedEventArgs args)
        {
            // Only TreeViewItem has this class handler, so the cast yields a TreeViewItem here.
            _currentItem = sender as TreeViewItem;
            _currentItem.InvalidateProperty(IsMouseDirectlyOverItemProperty);
            // Stops the bubbling so outer TreeViewItems do not take over the hover flag.
            args.Handled = true;
        }

        // This method is invoked when the mouse enters or leaves a TreeView item.
        private static void OnMouseTransition(object sender, MouseEventArgs args)
        {
            // Additional code so only one item at a time gets updated
            lock (IsMouseDirectlyOverItemProperty)
            {
                // Deselect the previous tree-view item, if one exists
                if (_currentItem != null)
                {
                    // The field is cleared before invalidating, so the coerce callback returns
                    // false for the old item.
                    var previous = _currentItem;
                    _currentItem = null;
                    previous.InvalidateProperty(IsMouseDirectlyOverItemProperty);
                }

                // Send the notification to the actual tree-view item
                if (Mouse.DirectlyOver is IInputElement element)
                {
                    // Raised on the element directly under the mouse, which may be a child inside
                    // the template of the item.
                    var eventArgs = new RoutedEventArgs(UpdateOverItemEvent);
                    element.RaiseEvent(eventArgs);
                }
            }
        }
    }
}
