using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.DebugValueControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the debug variable window.
    /// </summary>
    internal class DebugValueControlDockContent : ADockableContent
    {
        public DebugValueControl DebugValueControl { get; private set; }

        /// <summary>
        /// ContentId matches this window to its anchor in a restored layout. Changing it makes
        /// saved layouts lose the window, and it is re-docked at DefaultDockSide.
        /// </summary>
        public override string ContentId => "DebugValueControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Right;

        /// <summary>
        /// Initializes a new instance of the DebugValueControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public DebugValueControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            // Created once in the constructor. Every Init call puts this same control back into
            // the anchor.
            DebugValueControl = new DebugValueControl(this.mainViewController);
        }

        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected override void Init(ref LayoutAnchorable anchor)
        {
            var title = "Debug Values";
            anchor.Title = title;
            anchor.ToolTip = title;
            // Hide and close are both disabled, so the window always stays in the layout.
            anchor.CanHide = false;
            anchor.CanClose = false;
            anchor.Content = DebugValueControl;
        }
    }
}
