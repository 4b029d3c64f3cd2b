/*
 * Makes child containers the same TreeListViewItem type, so every level of the tree uses it. It
 * computes its depth lazily from the parent chain and keeps the selection near a removed child.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.Api.Controls.TreeListView
{
    public class TreeListViewItem : TreeViewItem
    {
        /// <summary>
        /// Cached after the first read and never reset, so a container moved to another depth keeps
        /// its old value.
        /// </summary>
        private int? level;

        public int Level
        {
            get
            {
                if (!level.HasValue)
                {
                    var parent = ItemsControlFromItemContainer(this) as TreeListViewItem;
                    // A top-level item's owner is the TreeListView, not a TreeListViewItem, so it
                    // gets 0; its child gets 1 and a grandchild gets 2.
                    level = parent != null ? parent.Level + 1 : 0;
                }
                return level.Value;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.RetainSelectionIndexAfterRemove(e);
            }
        }
    }
}
