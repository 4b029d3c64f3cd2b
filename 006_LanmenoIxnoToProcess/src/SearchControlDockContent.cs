/*
 * Hosts the search control in a pane titled "Search Results" that docks at the bottom by default.
 */
using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.SearchControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the search window.
    /// </summary>
    internal class SearchControlDockContent : ADockableContent
    {
        private readonly SearchControl searchControl;

        public override string ContentId => "SearchControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Bottom;

        public SearchControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            searchControl = new SearchControl(mainViewController);
            // Closing a solution hides the pane; Hide does nothing when no anchor exists in the
            // layout.
            mainViewController.UIController.SolutionClosed += (name, path) => Hide();
        }

        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected override void Init(ref LayoutAnchorable anchor)
        {
            anchor.Title = "Search Results";
            anchor.Content = searchControl;
        }
    }
}
