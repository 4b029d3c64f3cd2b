using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.DebugCallStackControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the debug call stack window.
    /// </summary>
    internal class DebugCallStackControlDockContent : ADockableContent
    {
        private readonly DebugCallStackControl debugCallStackControl;

        public override string ContentId => "DebugCallStackControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Bottom;

        public DebugCallStackControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            debugCallStackControl = new DebugCallStackControl(mainViewController);
        }

        protected override void Init(ref LayoutAnchorable anchor)
        {
            var title = "Call Stack";
            anchor.Title = title;
            anchor.ToolTip = title;
            anchor.CanHide = false;
            anchor.CanClose = false;
            anchor.Content = debugCallStackControl;
        }
    }
}
