using AvalonDock.Layout;
using Lanmeno.IxnoTo.UI.Controls.ValidationControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the validation window.
    /// </summary>
    internal class ValidationControlDockContent : ADockableContent
    {
        private ValidationControl validationControl;

        /// <summary>
        /// ContentId matches this window to its anchor in restored layouts. Changing it re-docks
        /// the window at DefaultDockSide.
        /// </summary>
        public override string ContentId => "ValidationControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Bottom;

        /// <summary>
        /// Initializes a new instance of the ValidationControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public ValidationControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            // Created once. Init may run again after layout changes and reuses it.
            validationControl = new ValidationControl(this.mainViewController);
        }

        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected override void Init(ref LayoutAnchorable anchor)
        {
            var title = "Validations";
            anchor.Title = title;
            anchor.Content = validationControl;
            // CanHide is false and CanClose keeps the library default.
            anchor.CanHide = false;
            anchor.ToolTip = title;
        }
    }
}
