using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmeno.Beltaro.Common.UI.Helpers {
    /// <summary>
    /// Helper methods for a TreeView.
    /// </summary>
    public static class TreeViewHelpers {
        /// <summary>
        /// One hovered item is shared across all trees in the process.
        /// </summary>
        private static TreeViewItem _currentItem = null;

        private static readonly DependencyPropertyKey IsMouseDirectlyOverItemKey;

        /// <summary>
        /// Is the mouse directly over the given node.
        /// </summary>
        public static readonly DependencyProperty IsMouseDirectlyOverItemProperty;

        private static readonly RoutedEvent UpdateOverItemEvent;

        /// <summary>
        /// Static constructor, registers classholder for MouseEnter and MouseLeave, and registers some properties to
        /// determine if the mouse is directly over an item in the <see cref="TreeView"/>.
        /// </summary>
        static TreeViewHelpers() {
            // The value is computed by coercion from _currentItem rather than stored.
            // InvalidateProperty makes WPF coerce it again.
            IsMouseDirectlyOverItemKey = DependencyProperty.RegisterAttachedReadOnly("IsMouseDirectlyOverItem", typeof(bool), typeof(TreeViewHelpers), new FrameworkPropertyMetadata(null, new CoerceValueCallback(CalculateIsMouseDirectlyOverItem)));
            IsMouseDirectlyOverItemProperty = IsMouseDirectlyOverItemKey.DependencyProperty;

            UpdateOverItemEvent = EventManager.RegisterRoutedEvent("UpdateOverItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeViewHelpers));
            // Passing true also delivers enter and leave events that other handlers already marked
            // handled.
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseEnterEvent, new MouseEventHandler(OnMouseTransition), true);
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseLeaveEvent, new MouseEventHandler(OnMouseTransition), true);
            // UpdateOverItem bubbles from the element under the mouse. The nearest TreeViewItem
            // ancestor handles it and stops it, so the innermost item wins.
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UpdateOverItemEvent, new RoutedEventHandler(OnUpdateOverItem));
        }

        /// <summary>
        /// Gets a <see cref="TreeViewItem"/> correspoding to a given item in a <see cref="TreeView"/>.
        /// </summary>
        /// <param name="treeView"><see cref="TreeView"/> to look for <paramref name="item"/>.</param>
        /// <param name="item">Item to retrieve container for.</param>
        public static TreeViewItem GetItemContainer(this TreeView treeView, object item) {

            var foundItem = GetItemContainerRecursive(treeView, item);

            if (foundItem != null) {
                return foundItem;
            }

            treeView.UpdateLayout();
            return GetItemContainerRecursive(treeView, item);
        }

        /// <summary>
        /// Forces a <see cref="TreeView"/> to be updated, if you are having problems retrieving values from a refresh.
        /// 
        /// This is a bit misleading in some ways as it forces a layout - yuck, but it shouldn't be too expensive considering most trees will be quite small
        /// </summary>
        /// <param name="treeView"><see cref="TreeView"/> to be refreshed.</param>
        public static void RefreshLayout(this TreeView treeView) {
            // Expands every realized item so its children get containers, then restores each
            // expanded state. Every push on the stack is matched by a pop.
            PropagateLayoutUpdate(treeView, new Stack<bool>());
        }

        private static TreeViewItem GetItemContainerRecursive(ItemsControl itemsControl, object item) {

            // try to get the item directly, it may already be created
            var foundItem = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

            if (foundItem != null) {
                return foundItem;
            }

            // next try it's children
            for (var i = 0; i < itemsControl.Items.Count; i++) {
                var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;

                if (container == null) {
                    continue;
                }

                foundItem = GetItemContainerRecursive(container, item);

                if (foundItem != null) {
                    return foundItem;
                }
            }

            return null;
        }

        private static void PropagateLayoutUpdate(ItemsControl itemsControl, Stack<bool> stack) {
            // go through all tree items and update layout if the item isn't expanded, reset it to expand at the end

            for (var i = 0; i < itemsControl.Items.Count; i++) {
                var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;

                if (container == null) {
                    continue;
                }

                stack.Push(container.IsExpanded);

                if (!container.IsExpanded) {
                    container.IsExpanded = true;
                    // The layout pass creates the child containers that the recursive call then
                    // walks.
                    container.UpdateLayout();
                }

                PropagateLayoutUpdate(container, stack);
                container.IsExpanded = stack.Pop();
            }
        }

        /// <summary>
        /// Gets a Boolean value that indicates if the mouse is directly over given element (in the <see cref="TreeView"/> container).
        /// </summary>
        /// <param name="obj">Item being returned for.</param>
        public static bool GetIsMouseDirectlyOverItem(DependencyObject obj) {
            return (bool)obj.GetValue(IsMouseDirectlyOverItemProperty);
        }

        #region Private Methods

        /// <summary>
        /// Determines what item in the <see cref="TreeView"/> the mouse is directly over.
        /// </summary>
        /// <param name="item">The item being checked.</param>
        /// <param name="value">The uncoerced value.</param>
        /// <returns>True if <paramref name="item"/> is the item the mouse is currently over.</returns>
        private static object CalculateIsMouseDirectlyOverItem(DependencyObject item, object value) {
            // The uncoerced value is ignored; only the current item reports true.
            return item == _currentItem;
        }

        /// <summary>
        /// Sets the currently known item as the one the mouse is over via an event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Tells us if there has been a change of item that the mouse is currently over.</param>
        private static void OnUpdateOverItem(object sender, RoutedEventArgs args) {
            // invalidate the current container so it picks up the new coerced value
            _currentItem = sender as TreeViewItem;
            _currentItem.InvalidateProperty(IsMouseDirectlyOverItemProperty);

            args.Handled = true;
        }

        /// <summary>
        /// Event handling for determining when the mouse moves.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Mouse event arguments.</param>
        private static void OnMouseTransition(object sender, MouseEventArgs args) {
            // The old item is cleared and invalidated first so it drops to false before the new
            // item is found.
            lock (IsMouseDirectlyOverItemProperty) {
                if (_currentItem != null) {
                    var tmp = _currentItem;
                    _currentItem = null;
                    tmp.InvalidateProperty(IsMouseDirectlyOverItemProperty);
                }

                // If the mouse is over nothing inside a TreeViewItem, no handler runs and no item
                // is marked.
                var inputElement = Mouse.DirectlyOver;
                if (inputElement != null) {
                    var overItemEventArgs = new RoutedEventArgs(UpdateOverItemEvent);
                    inputElement.RaiseEvent(overItemEventArgs);
                }
            }
        }
        #endregion
    }
}
