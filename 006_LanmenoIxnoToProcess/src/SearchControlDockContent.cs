using AvalonDock.Layout;
using Lanmeno.IxnoTo.Process.Controls.SearchControl;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>
    /// The dockable container for the search window.
    /// </summary>
    public class SearchControlDockContent : ADockableContent
    {
        private readonly SearchControl searchControl;

        public override string ContentId => "SearchControlDockContent";
        protected override MainViewDocker.DockSide DefaultDockSide => MainViewDocker.DockSide.Bottom;

        public SearchControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            searchControl = new SearchControl(mainViewController);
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
