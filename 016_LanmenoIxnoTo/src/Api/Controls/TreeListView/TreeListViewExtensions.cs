using System.Collections.Specialized;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.Api.Controls.TreeListView
{
    internal static class TreeListViewExtensions
    {
        /// When an item is deleted, retain the index of the selected item by selecting
		/// the item above it. Without this, the selection will always jumpt to first item.
		public static void RetainSelectionIndexAfterRemove(this ItemsControl itemsControl,
            NotifyCollectionChangedEventArgs e)
        {
            // A trailing DummyItem is not counted, so the selection never lands on it.
            var unselectableItemsCount = itemsControl.Items.IsEmpty
                                         || !(itemsControl.Items[itemsControl.Items.Count - 1] is DummyItem)
                ? itemsControl.Items.Count
                : itemsControl.Items.Count - 1;

            // Acts only when the removed item was selected and something is left to select.
            if (unselectableItemsCount != 0 && ((UIItem) e.OldItems[0]).IsSelected)
            {
                // Picks the item now at the removed index, or the last counted item when the
                // removal was at the end.
                var lastItem = (TreeListViewItem) itemsControl.ItemContainerGenerator.ContainerFromIndex(
                    System.Math.Min(e.OldStartingIndex, unselectableItemsCount - 1));
                if (lastItem != null)
                    lastItem.IsSelected = true;
            }
        }
    }
}
