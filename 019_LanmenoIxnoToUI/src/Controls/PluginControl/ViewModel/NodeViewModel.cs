using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl.ViewModel
{
    /// <summary>
    /// Node view model class
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged" />
    public abstract class NodeViewModel : INotifyPropertyChanged
    {
        private bool isExpanded;
        private bool isExpandedSearch;
        private bool isHovered;
        private bool isSelected;
        private bool isVisible;
        private ControlTemplate icon;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeViewModel"/> class.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        public NodeViewModel(NodeViewModel parent = null)
        {
            Parent = parent;
            // Nodes start visible until a filter runs.
            isVisible = true;
            // Nodes start expanded for search, so matches in them are shown without the user
            // expanding anything.
            isExpandedSearch = true;
            // The command is created once per node. Derived types override FindReferences and
            // CanExecuteFindReferences rather than replacing the command.
            FindReferencesCommand = new DelegateCommand(FindReferences, CanExecuteFindReferences);
        }

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        public NodeViewModel Parent { get; }
        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get; protected set; }
        /// <summary>
        /// Gets the node's metadata.
        /// </summary>
        public object Tag { get; protected set; }
        /// <summary>
        /// Gets the icon.
        /// </summary>
        public ControlTemplate Icon
        {
            get => icon;
            protected set
            {
                // A reference comparison, so assigning the same template again raises no
                // notification.
                if (value != icon)
                {
                    icon = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this node is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    OnPropertyChanged();
                }

                // This sits outside the change check, so setting true again still expands every
                // ancestor. Collapsing never propagates upward.
                if (isExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this node is expanded (for search purposes only).
        /// </summary>
        public bool IsExpandedSearch
        {
            get { return isExpandedSearch; }
            set
            {
                if (value != isExpandedSearch)
                {
                    isExpandedSearch = value;
                    OnPropertyChanged();
                }

                // Expanded-search state propagates up the same way. Setting false affects only
                // this node.
                if (isExpandedSearch && Parent != null)
                {
                    Parent.IsExpandedSearch = true;
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this node is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this node is hovered.
        /// </summary>
        public bool IsHovered
        {
            get { return isHovered; }
            set
            {
                if (value != isHovered)
                {
                    isHovered = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this node is visible.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            protected set
            {
                if (value != isVisible)
                {
                    isVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets the find references command.
        /// </summary>
        public ICommand FindReferencesCommand { get; }

        /// <summary>
        /// Each node type decides its own visibility. It must accept null or blank text, because
        /// the search text is set to null when a solution closes.
        /// </summary>
        internal abstract void SetVisibility(string searchText);

        /// <summary>
        /// Finds the node references.
        /// </summary>
        protected virtual void FindReferences() { }

        /// <summary>
        /// Returns if the find references command can execute.
        /// </summary>
        protected virtual bool CanExecuteFindReferences() => true;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged">PropertyChanged</see> event.
        /// </summary>
        /// <param name="propertyName">Name of the property that has changed.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
