using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.UI.Controls.ProcessControl.Helpers
{
    /// <summary>
    /// Draws a box in a process row: the dashed placeholder where functions can be added, or the
    /// marker where a dragged function will be dropped.
    /// </summary>
    public class PlaceHolderAdorner : Adorner
    {
        public enum BoxDrawStyle
        {
            PlaceHolderStyle,
            DragDropStyle
        }

        private static readonly Pen placeHolderPen = new(Brushes.Gray, 1) { DashStyle = DashStyles.Dash };
        private static readonly Pen dragDropPen = new(SystemColors.HighlightBrush, 2);

        private FrameworkElement itemBoundsToUse;
        private bool drawAdornerAtTop;

        public PlaceHolderAdorner(FrameworkElement adornedElement, FrameworkElement itemBoundsToUse, bool drawAdornerAtTop) : base(adornedElement)
        {
            this.itemBoundsToUse = itemBoundsToUse;
            this.drawAdornerAtTop = drawAdornerAtTop;
            IsHitTestVisible = false;
        }

        public BoxDrawStyle DrawStyle { get; set; }

        public bool DrawBackground { get; set; }

        public int IndentationLevel { get; set; }

        public double HorizontalOffset { get; set; }

        /// <summary>
        /// Moves the box to the element and side given and redraws it.
        /// </summary>
        public void UpdateAdorner(FrameworkElement itemBoundsToUse, bool drawAdornerAtTop)
        {
            this.itemBoundsToUse = itemBoundsToUse;
            this.drawAdornerAtTop = drawAdornerAtTop;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var bounds = itemBoundsToUse ?? (FrameworkElement)AdornedElement;
            // The box starts where the row's name starts at this indentation.
            double x = (DrawStyle == BoxDrawStyle.DragDropStyle ? AdornerConstants.BreakpointColumnTemplateWidth + AdornerConstants.TreeListViewItemIndentationOffset : 0)
                       + IndentationLevel * AdornerConstants.IndentWidth + AdornerConstants.ToggleButtonOffset + HorizontalOffset;
            double y = drawAdornerAtTop ? 0 : bounds.ActualHeight - AdornerConstants.BoxHeight - 1;
            var box = new Rect(x, y, AdornerConstants.BoxWidth, AdornerConstants.BoxHeight);

            if (DrawStyle == BoxDrawStyle.DragDropStyle)
            {
                // The drop position is marked by a line along the box's top or bottom edge.
                double lineY = drawAdornerAtTop ? box.Top : box.Bottom;
                drawingContext.DrawLine(dragDropPen, new Point(box.Left, lineY), new Point(box.Right, lineY));
                return;
            }

            drawingContext.DrawRectangle(DrawBackground ? Brushes.Transparent : null, placeHolderPen, box);
        }
    }
}
