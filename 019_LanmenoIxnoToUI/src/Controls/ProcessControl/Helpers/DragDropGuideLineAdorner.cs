using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.UI.Controls.ProcessControl.Helpers
{
    /// <summary>
    /// Draws the guide lines of a process row while a function is dragged over the process: a line
    /// above the row and one down its indentation, so the user sees where a drop lands.
    /// </summary>
    public class DragDropGuideLineAdorner : Adorner
    {
        private static readonly Pen guideLinePen = new(Brushes.Gray, 1);
        private static readonly Pen dummyItemGuideLinePen = new(Brushes.Gray, 1) { DashStyle = DashStyles.Dot };

        public DragDropGuideLineAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public int IndentationLevel { get; set; }

        public double HorizontalOffset { get; set; }

        /// <summary>
        /// The empty row at the end of the process, whose lines are drawn dotted.
        /// </summary>
        public bool IsDummyItem { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var pen = IsDummyItem ? dummyItemGuideLinePen : guideLinePen;
            double x = AdornerConstants.BreakpointColumnTemplateWidth + AdornerConstants.TreeListViewItemIndentationOffset
                       + IndentationLevel * AdornerConstants.IndentWidth + HorizontalOffset;
            var size = AdornedElement.RenderSize;

            drawingContext.DrawLine(pen, new Point(x, 0), new Point(size.Width, 0));
            drawingContext.DrawLine(pen, new Point(x, 0), new Point(x, size.Height));
        }
    }
}
