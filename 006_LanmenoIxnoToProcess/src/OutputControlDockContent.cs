/*
 * Hosts the output control in a dockable pane that docks left by default, and keeps its tab title
 * in step with the UI controller's current object. The constructor subscribes to current-object
 * changes, and the handler tracks one item at a time, only when it is a Function or
 * ProcessBaseParameter. While an item is tracked, changes to its Name re-title the tab.
 * UpdateTitle writes to the anchor stored by Init, so it relies on Init having run first.
 */
using AvalonDock.Layout;
using System.ComponentModel;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Controls.OutputControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the output window.
    /// </summary>
    internal class OutputControlDockContent : ADockableContent
    {
        private OutputControl outputControl;
        private LayoutAnchorable anchor;
        private const string defaultTabName = "Definition";
        private UIItem currentItem = null;

        public override string ContentId => "OutputControlDockContent";
        protected override Layout.DockingLayout.DockSide DefaultDockSide => Layout.DockingLayout.DockSide.Left;

        /// <summary>
        /// Initializes a new instance of the OutputControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        public OutputControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            outputControl = new OutputControl(mainViewController);
            mainViewController.UIController.CurrentObjectChanged += UIController_CurrentObjectChanged;
        }

        private void UIController_CurrentObjectChanged(UIItem currentObject)
        {
            // Reselecting the same object returns early, so the handler is not subscribed to the
            // same item twice.
            if (currentObject == currentItem)
                return;
            // Unhooking the previous item stops its later renames from changing this tab's title.
            if (currentItem != null)
                currentItem.PropertyChanged -= CurrentItem_PropertyChanged;

            // Any other type, or null, clears the tracked item, which gives the plain "Definition"
            // title.
            if (currentObject is Function || currentObject is ProcessBaseParameter)
                currentItem = currentObject;
            else
                currentItem = null;

            UpdateTitle();
            if (currentItem != null)
                currentItem.PropertyChanged += CurrentItem_PropertyChanged;
        }

        private void CurrentItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(currentItem.Name))
                UpdateTitle();
        }

        private void UpdateTitle()
        {
            // For example, a tracked item named "Foo" gives "Definition (Foo)".
            var title = currentItem == null ? defaultTabName : defaultTabName + " (" + currentItem.Name + ")";
            anchor.Title = title;
            anchor.ToolTip = title;
        }

        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected override void Init(ref LayoutAnchorable anchor)
        {
            // The base class calls Init again after each layout change, so this keeps the
            // reference pointing at the anchor in the current layout.
            this.anchor = anchor;
            anchor.Title = defaultTabName;
            anchor.ToolTip = defaultTabName;
            anchor.Content = outputControl;
        }
    }
}
