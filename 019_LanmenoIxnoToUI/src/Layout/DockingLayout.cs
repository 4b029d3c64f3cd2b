using System.Linq;
using AvalonDock.Layout;

namespace Lanmeno.IxnoTo.UI.Layout
{
    /// <summary>
    /// Places the dock panels of the main window and saves which of them are shown.
    /// </summary>
    internal sealed class DockingLayout
    {
        /// <summary>
        /// The side of the main window a dock panel goes to when it is first shown.
        /// </summary>
        public enum DockSide
        {
            Left,
            Right,
            Bottom
        }

        private readonly MainViewController controller;

        public DockingLayout(MainViewController controller)
        {
            this.controller = controller;

            // The debug panels are shown only while debugging.
            controller.DebugModeEntered += (sender, args) => EnterDebuggerLayout();
            controller.DebugModeExited += (sender, args) => ExitDebuggerLayout();
        }

        private ADockableContent[] ToolContents =>
        [
            controller.SolutionDockContent,
            controller.PropertyDockContent,
            controller.OutputDockContent,
            controller.PluginDockContent,
            controller.ValidationDockContent,
            controller.SearchDockContent,
            controller.FindReferencesDockContent,
            controller.TestExplorerDockContent
        ];

        private ADockableContent[] DebugContents =>
        [
            controller.DebugOutputDockContent,
            controller.DebugCallStackDockContent,
            controller.DebugValuesDockContent
        ];

        /// <summary>
        /// Gets the dock panel element with the content id, or null when it is not in the layout.
        /// </summary>
        public LayoutAnchorable GetAnchor(string contentId)
        {
            return controller.MainView.DockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(a => a.ContentId == contentId);
        }

        /// <summary>
        /// Adds the dock panel element to the layout at the side given.
        /// </summary>
        public void DockAnchor(LayoutAnchorable anchor, DockSide side)
        {
            anchor.AddToLayout(controller.MainView.DockManager, side switch
            {
                DockSide.Left => AnchorableShowStrategy.Left,
                DockSide.Right => AnchorableShowStrategy.Right,
                _ => AnchorableShowStrategy.Bottom
            });
        }

        /// <summary>
        /// Shows the tool panels, except those that were hidden when the layout was saved.
        /// </summary>
        public void LoadLayout()
        {
            foreach (var content in ToolContents)
            {
                content.Show();
                if (controller.LayoutConfiguration.HiddenContentIds.Contains(content.ContentId))
                    content.Hide();
            }
        }

        /// <summary>
        /// Records which tool panels are hidden, for the next start.
        /// </summary>
        public void SaveLayout()
        {
            controller.LayoutConfiguration.HiddenContentIds = ToolContents.Where(c => c.IsHidden).Select(c => c.ContentId).ToArray();
        }

        /// <summary>
        /// Shows every tool panel again at its place, as on a first start.
        /// </summary>
        public void ReloadDockPanelContents()
        {
            controller.LayoutConfiguration.HiddenContentIds = [];
            LoadLayout();
        }

        public void ExitDebuggerLayout()
        {
            foreach (var content in DebugContents)
                content.Hide();
        }

        private void EnterDebuggerLayout()
        {
            foreach (var content in DebugContents)
                content.Show();
        }
    }
}
