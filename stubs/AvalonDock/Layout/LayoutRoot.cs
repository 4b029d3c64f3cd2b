// Stand-in for AvalonDock.Layout.LayoutRoot (AvalonDock, not served here): the top of the layout tree,
// which starts with one document pane and knows the active content.

using System;

namespace AvalonDock.Layout
{
    public class LayoutRoot : LayoutGroup
    {
        private LayoutContent activeContent;

        public LayoutRoot()
        {
            Children.Add(new LayoutDocumentPane());
        }

        /// <summary>
        /// The content that is active, or null.
        /// </summary>
        public LayoutContent ActiveContent
        {
            get { return activeContent; }

            set
            {
                if (activeContent == value)
                {
                    return;
                }

                var previous = activeContent;
                activeContent = value;
                previous?.RaiseIsActiveChanged();
                value?.RaiseIsActiveChanged();
                RaisePropertyChanged(nameof(ActiveContent));
            }
        }

        /// <summary>
        /// Raised when an element is added, removed, shown or hidden anywhere in the tree.
        /// </summary>
        internal event EventHandler Updated;

        internal DockingManager Manager { get; set; }

        internal void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
