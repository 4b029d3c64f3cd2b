using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.TestExplorerControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the test explorer window.
    /// </summary>
    internal class TestExplorerControlDockContent : ADockableContent
    {
        private readonly TestExplorerControl testExplorerControl;

        public override string ContentId => "TestExplorerControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Bottom;

        public TestExplorerControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            testExplorerControl = new TestExplorerControl(mainViewController);
        }

        /// <summary>
        /// True while tests run.
        /// </summary>
        public bool IsBusy => testExplorerControl.IsBusy;

        protected override void Init(ref LayoutAnchorable anchor)
        {
            var title = "Test Explorer";
            anchor.Title = title;
            anchor.ToolTip = title;
            anchor.Content = testExplorerControl;
        }
    }
}
