using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.FindReferencesControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the find references window.
    /// </summary>
    internal class FindReferencesControlDockContent : ADockableContent
    {
        private readonly FindReferencesControl findReferencesControl;

        public override string ContentId => "FindReferencesControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Bottom;

        public FindReferencesControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            findReferencesControl = new FindReferencesControl(mainViewController);
            mainViewController.UIController.SolutionClosed += (name, path) => Hide();
        }

        protected override void Init(ref LayoutAnchorable anchor)
        {
            anchor.Title = "Find References";
            anchor.Content = findReferencesControl;
        }
    }
}
