using AvalonDock.Layout;
using Lanmeno.IxnoTo.Process.Controls.SolutionControl;
using System.Security.Policy;
using Lanmeno.IxnoTo.API;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>
    /// The dockable container for the solution explorer window.
    /// </summary>
    public class SolutionControlDockContent : ADockableContent
    {
        public SolutionControl SolutionControl { get; private set; }

        public override string ContentId => "SolutionControlDockContent";
        protected override MainViewDocker.DockSide DefaultDockSide => MainViewDocker.DockSide.Left;

        /// <summary>
        /// Initializes a new instance of the SolutionControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public SolutionControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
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
            anchor.CanHide = false;
            anchor.ToolTip = title;
        }
    }
}
