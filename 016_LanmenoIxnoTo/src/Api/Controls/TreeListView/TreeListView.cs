/*
 * Provides a TreeView whose containers are TreeListViewItem and which carries a column collection
 * and a header visibility for templates to bind to. When a top-level item is removed, the
 * selection moves to a neighbouring item through RetainSelectionIndexAfterRemove. When the
 * selection changes while the tree holds keyboard focus, focus moves to the new item's container.
 * The container helpers walk ItemContainerGenerator recursively, so they see only containers that
 * have been generated.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Helpers;

namespace Lanmeno.IxnoTo.Api.Controls.TreeListView
{
    public class TreeListView : TreeView
    {
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            "Columns", typeof(GridViewColumnCollection),
            typeof(TreeListView), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty HeadersVisibilityProperty = DependencyProperty.Register(
            "HeadersVisibility", typeof(Visibility),
            typeof(TreeListView), new FrameworkPropertyMetadata());

        public TreeListView()
        {
            SelectedItemChanged += UpdateKeyboardFocusForNewItem;
        }

        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection) GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public Visibility HeadersVisibility
        {
            get { return (Visibility) GetValue(HeadersVisibilityProperty); }
            set { SetValue(HeadersVisibilityProperty, value); }
        }

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        public void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Returns null when the item has no generated container or that container is not a
        /// TreeListViewItem.
        /// </summary>
        public TreeListViewItem GetItemContainer(object item)
        {
            return TreeViewHelpers.GetItemContainer(this, item) as TreeListViewItem;
        }

        /// <summary>
        /// Only generated containers are cleared; items whose containers were never created keep
        /// their selection state.
        /// </summary>
        public void DeselectAllNodes()
        {
            foreach (var item in GetAllItemContainers())
                item.IsSelected = false;
        }

        public System.Collections.ObjectModel.Collection<TreeListViewItem> GetAllItemContainers(bool expandedItemsOnly = false)
        {
            return GetAllItemContainers(this, expandedItemsOnly);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Runs after base processing, so Items already reflects the removal when the
                // replacement index is computed.
                this.RetainSelectionIndexAfterRemove(e);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        /// <summary>
        /// An item that is already a TreeListViewItem is used as its own container, and no wrapper
        /// is generated.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }

        private void UpdateKeyboardFocusForNewItem(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null)
            {
                TreeListViewItem newTreeListViewItem = GetItemContainer(e.NewValue);
                // Focus is moved only if it is already inside the tree, so a selection set from
                // code does not pull focus in from elsewhere; an already focused item is left
                // alone.
                if (newTreeListViewItem != null && IsKeyboardFocusWithin && !newTreeListViewItem.IsKeyboardFocused)
                {
                    Keyboard.Focus(newTreeListViewItem);
                }
            }
        }

        /// <summary>
        /// Builds a depth-first, pre-order list in which each parent comes before its descendants.
        /// With expandedItemsOnly, a collapsed item is itself included but its children are
        /// skipped. For example, root A (collapsed) with child B gives [A] rather than [A, B].
        /// </summary>
        private static System.Collections.ObjectModel.Collection<TreeListViewItem> GetAllItemContainers(
            ItemsControl itemsControl, bool expandedItemsOnly = false)
        {
            var result = new System.Collections.ObjectModel.Collection<TreeListViewItem>();
            for (var i = 0; i < itemsControl.Items.Count; i++)
            {
                // ContainerFromIndex returns null for indexes without a generated container, and
                // those subtrees are skipped.
                var item = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as TreeListViewItem;
                if (item != null)
                {
                    result.Add(item);

                    if (!expandedItemsOnly || item.IsExpanded)
                    {
                        foreach (var subItem in GetAllItemContainers(item, expandedItemsOnly))
                            result.Add(subItem);
                    }
                }
            }
            return result;
        }
    }
}
