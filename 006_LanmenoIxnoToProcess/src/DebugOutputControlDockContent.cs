using AvalonDock.Layout;
using Lanmeno.IxnoTo.Process.Controls.DebugOutputControl;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>
    /// The dockable container for the debug output window.
    /// </summary>
    public class DebugOutputControlDockContent : ADockableContent
    {
        private DebugOutputControl debugOutputControl;

        public override string ContentId => "DebugOutputControlDockContent";
        protected override MainViewDocker.DockSide DefaultDockSide => MainViewDocker.DockSide.Bottom;

        /// <summary>
        /// Initializes a new instance of the DebugOutputControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public DebugOutputControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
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
            anchor.CanHide = false;
            anchor.CanClose = false;
            anchor.Content = debugOutputControl;
        }
    }
}
