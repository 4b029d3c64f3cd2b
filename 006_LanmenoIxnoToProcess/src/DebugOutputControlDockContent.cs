using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.DebugOutputControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the debug output window.
    /// </summary>
    internal class DebugOutputControlDockContent : ADockableContent
    {
        private DebugOutputControl debugOutputControl;

        /// <summary>
        /// ContentId is the key used to find this window in a saved layout. Renaming it makes
        /// existing layouts miss it, and the window is re-added at DefaultDockSide.
        /// </summary>
        public override string ContentId => "DebugOutputControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Bottom;

        /// <summary>
        /// Initializes a new instance of the DebugOutputControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public DebugOutputControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            // Built once. Init can run again after layout changes and reattaches this same
            // instance.
            debugOutputControl = new DebugOutputControl(this.mainViewController);
        }

        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected override void Init(ref LayoutAnchorable anchor)
        {
            var title = "Debug Output";
            anchor.Title = title;
            anchor.ToolTip = title;
            // CanHide and CanClose are false, so the user cannot remove this window from the
            // layout.
            anchor.CanHide = false;
            anchor.CanClose = false;
            anchor.Content = debugOutputControl;
        }
    }
}
