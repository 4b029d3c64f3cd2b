// Stand-in for AvalonDock.Layout.LayoutElement (AvalonDock, not served here): the base of every node
// of the layout tree, with its parent and property change notification.

using System.ComponentModel;

namespace AvalonDock.Layout
{
    public abstract class LayoutElement : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The group that holds this element, or null when it is not in a layout.
        /// </summary>
        public LayoutElement Parent { get; internal set; }

        /// <summary>
        /// The root of the layout this element is in, or null.
        /// </summary>
        internal LayoutRoot Root
        {
            get
            {
                LayoutElement element = this;
                while (element.Parent != null)
                {
                    element = element.Parent;
                }

                return element as LayoutRoot;
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the root that what is shown has changed, so that the docking manager shows it again.
        /// </summary>
        internal void NotifyLayoutUpdated()
        {
            Root?.RaiseUpdated();
        }
    }
}
