using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System;

namespace Lanmeno.IxnoTo.Process.Controls.FlowDiagramControl
{
    /// <summary>
    /// Represents the main canvas of a process diagram.
    /// </summary>
    public class DesignerCanvas : Canvas
    {
        private SelectionService selectionService;

        /// <summary>
        /// Gets the selection service.
        /// </summary>
        /// <value>
        /// The selection service.
        /// </value>
        internal SelectionService SelectionService
        {
            get
            {
                // Created on first access; each canvas keeps a single service for its lifetime.
                if (selectionService == null)
                {
                    selectionService = new SelectionService(this);
                }
                return selectionService;
            }
        }

        /// <summary>
        /// Called when any mouse button is pressed down.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // True only when the press hits the canvas background; presses on child items arrive
            // with the child as source.
            if (e.Source == this)
            {
                // If clicked on blank area, deselect all current items
                this.SelectionService.ClearSelection();

                // Attach keyboard events to canvas
                Focus();
                // Stops the press from bubbling further up the tree.
                e.Handled = true;
            }
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and 
        /// determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class. 
        /// </summary>
        /// <param name="constraint">
        /// An upper limit <see cref="Size"/> should not exceed.
        /// </param>
        /// <returns>The <see cref="Size"/> that this element determines it requires during layout, 
        /// based on its calculations of child object allotted sizes.
        /// </returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Starts at 0x0, and the constraint is not applied to the result, so the canvas
            // reports its content extent.
            Size idealSize = new Size();
            foreach (UIElement element in this.InternalChildren)
            {
                double left = GetLeft(element);
                double top = GetTop(element);
                // An unset Canvas.Left or Canvas.Top reads as NaN, and Canvas places such children
                // at the origin.
                left = double.IsNaN(left) ? 0 : left;
                top = double.IsNaN(top) ? 0 : top;

                //measure desired size for each child
                element.Measure(constraint);

                Size desiredSize = element.DesiredSize;
                // A NaN here would make Math.Max return NaN for the whole extent.
                if (!double.IsNaN(desiredSize.Width) && !double.IsNaN(desiredSize.Height))
                {
                    // Keeps the farthest right and bottom edges, e.g. a child at left 200 with
                    // width 80 needs width 280.
                    idealSize.Width = Math.Max(idealSize.Width, left + desiredSize.Width);
                    idealSize.Height = Math.Max(idealSize.Height, top + desiredSize.Height);
                }
            }
            // Adds a 10-pixel margin past the farthest child, so 280 becomes 290 and an empty
            // canvas measures 10x10.
            idealSize.Width += 10;
            idealSize.Height += 10;
            return idealSize;
        }

        /// <summary>
        /// Sets the connector decorator template for the item.
        /// </summary>
        /// <param name="item">The designer item to set the template for.</param>
        public void SetConnectorDecoratorTemplate(DesignerItem item)
        {
            // FindName only finds template parts once the template has been applied.
            if (item.ApplyTemplate() && item.Content is UIElement)
            {
                ControlTemplate template = DesignerItem.GetConnectorDecoratorTemplate(item.Content as UIElement);
                Control connectorDecorator = item.Template.FindName("PART_ConnectorDecorator", item) as Control;
                // If either is missing, the decorator keeps its current template.
                if (connectorDecorator != null && template != null)
                {
                    connectorDecorator.Template = template;
                }
            }
        }
    }
}
