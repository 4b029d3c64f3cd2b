using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.SolutionControl;
using System.Security.Policy;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the solution explorer window.
    /// </summary>
    internal class SolutionControlDockContent : ADockableContent
    {
        public SolutionControl SolutionControl { get; private set; }

        /// <summary>
        /// ContentId matches this window to its anchor in restored layouts. Changing it re-docks
        /// the window at DefaultDockSide.
        /// </summary>
        public override string ContentId => "SolutionControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Left;

        /// <summary>
        /// Initializes a new instance of the SolutionControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public SolutionControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            // A single control instance is reused by every Init call.
            SolutionControl = new SolutionControl(mainViewController);
        }

        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected override void Init(ref LayoutAnchorable anchor)
        {
            var title = "Solution Explorer";
            anchor.Title = title;
            anchor.Content = SolutionControl;
            // CanHide is false while CanClose keeps the library default. Closing it from a
            // document pane hides it instead.
            anchor.CanHide = false;
            anchor.ToolTip = title;
        }
    }
}
