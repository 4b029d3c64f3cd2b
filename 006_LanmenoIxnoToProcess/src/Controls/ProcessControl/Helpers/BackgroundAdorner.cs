using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.Process.Controls.ProcessControl.Helpers
{
    /// <summary>
    /// Adorner to draw white background behind TreeListViewItem indentation level rectangles.
    /// </summary>
    public class BackgroundAdorner : Adorner
    {
        /// <summary>
        /// Matches the width of 24 given to the breakpoint column in the XAML.
        /// </summary>
        private const double breakpointColumnTemplateWidth = 24;
        private const double treeListViewItemIndentationOffset = 6;
        /// <summary>
        /// Fixed width used only for this paint area; it does not follow the 120 applied to the
        /// statistics column at run time.
        /// </summary>
        private const double debugStatisticsColumnWidth = 33;
        private const double boxHeight = 18;

        private static Brush backgroundBrush;

        private FrameworkElement adornedElement;

        static BackgroundAdorner()
        {
            // Create brushes for the background color, used to draw over other design items.
            backgroundBrush = new SolidColorBrush
            {
                Color = Color.FromRgb(255, 255, 255)
            };
        }

        /// <summary>
        /// Initializes a new instance of the BackgroundAdorner class.
        /// </summary>
        /// <param name="adornedElement">The element being adorned.</param>
        public BackgroundAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            this.adornedElement = adornedElement;
        }

        /// <summary>
        /// Draws the background rectangles for the adorned element.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing instructions for a specific element.
        /// This context is provided to the layout system.
        /// </param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Places a box of height 18 at the bottom of the element with a 1-pixel margin; both
            // rectangles extend 1 pixel above it and 2 pixels below.
            double boxMinY = AdornedElement.DesiredSize.Height - boxHeight - 1;

            // Left background rectangle
            drawingContext.DrawRectangle(backgroundBrush,
                null,
                new Rect(new Point(0, boxMinY - 1),
                    new Point(treeListViewItemIndentationOffset + breakpointColumnTemplateWidth + 1, boxMinY + boxHeight + 2)));

            // Debug statistics background rectangle
            drawingContext.DrawRectangle(backgroundBrush,
                null,
                new Rect(new Point(adornedElement.ActualWidth - debugStatisticsColumnWidth, boxMinY - 1),
                    new Point(adornedElement.ActualWidth, boxMinY + boxHeight + 2)));
        }
    }
}
