using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmeno.IxnoTo.UI.Controls.PluginControl.ViewModel
{
    /// <summary>
    /// Base class for categories and items.
    /// </summary>
    public abstract class ComplexViewModel : NodeViewModel
    {
        /// <summary>
        /// List of child nodes, if there are any.
        /// </summary>
        public ObservableCollection<NodeViewModel> Children { get; } = [];

        public ComplexViewModel(NodeViewModel parent = null)
            : base(parent)
        { }

        /// <summary>
        /// Sets expanded search on this node and all nested complex nodes; leaf nodes are skipped.
        /// </summary>
        public void ResetExpandedSearch()
        {
            IsExpandedSearch = true;
            foreach (var node in Children)
                (node as ComplexViewModel)?.ResetExpandedSearch();
        }

        /// <summary>
        /// Children are updated first so the parent's visibility reflects their new state. A node
        /// with no children becomes hidden.
        /// </summary>
        internal override void SetVisibility(string searchText)
        {
            foreach (var node in Children)
                node.SetVisibility(searchText);
            // A category is visible if at least one of the children is visible.
            IsVisible = Children.Any(c => c.IsVisible);
        }
    }
}
