using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.PluginControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the plugins dialog.
    /// </summary>
    internal class PluginControlDockContent : ADockableContent
    {
        public PluginControl PluginControl { get; private set; }

        /// <summary>
        /// ContentId links this window to its anchor in a restored layout. A changed value makes
        /// the window reappear at DefaultDockSide.
        /// </summary>
        public override string ContentId => "PluginControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Right;

        /// <summary>
        /// Initializes a new instance of the PluginControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public PluginControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            // The control gets only the UIController, not the main view controller.
            PluginControl = new PluginControl(this.mainViewController.UIController);
        }
        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected override void Init(ref LayoutAnchorable anchor)
        {
            var title = "Plugins";
            anchor.Title = title;
            anchor.Content = PluginControl;
            // CanHide is false but CanClose is left unset, so closing stays governed by the
            // library default.
            anchor.CanHide = false;
            anchor.ToolTip = title;
        }
    }
}
