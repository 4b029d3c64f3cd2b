// Stand-in for the AvalonDock.Layout container elements (AvalonDock, not served here): a group of
// child elements, and the pane, pane group and floating window kinds that the designer names.

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace AvalonDock.Layout
{
    public abstract class LayoutGroup : LayoutElement
    {
        protected LayoutGroup()
        {
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public ObservableCollection<LayoutElement> Children { get; } = new ObservableCollection<LayoutElement>();

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutElement child in e.OldItems)
                {
                    if (child.Parent == this)
                    {
                        child.Parent = null;
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (LayoutElement child in e.NewItems)
                {
                    // An element sits in one group at a time: adding it elsewhere moves it.
                    if (child.Parent is LayoutGroup oldParent && oldParent != this)
                    {
                        oldParent.Children.Remove(child);
                    }

                    child.Parent = this;
                }
            }

            NotifyLayoutUpdated();
        }
    }

    /// <summary>
    /// The pane that holds the documents.
    /// </summary>
    public class LayoutDocumentPane : LayoutGroup
    {
    }

    /// <summary>
    /// A pane that holds tool windows (anchorables).
    /// </summary>
    internal class LayoutAnchorablePane : LayoutGroup
    {
    }

    /// <summary>
    /// A group of anchorable panes docked to one side, with its docked size.
    /// </summary>
    public class LayoutAnchorablePaneGroup : LayoutGroup
    {
        /// <summary>
        /// The side the group is docked to.
        /// </summary>
        internal AnchorableShowStrategy Side { get; set; }

        public GridLength DockWidth { get; set; } = new GridLength(1.0, GridUnitType.Star);

        public GridLength DockHeight { get; set; } = new GridLength(1.0, GridUnitType.Star);

        public double DockMinWidth { get; set; } = 25.0;

        public double DockMinHeight { get; set; } = 25.0;
    }

    /// <summary>
    /// A floating window of documents. This stand-in floats nothing, so none is ever made by it.
    /// </summary>
    public class LayoutDocumentFloatingWindow : LayoutGroup
    {
    }
}
