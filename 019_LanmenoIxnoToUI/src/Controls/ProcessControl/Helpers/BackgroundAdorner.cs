/*
 * Paints two background-coloured boxes over the bottom strip of the adorned element: one at the
 * left edge and one at the right edge where the debug statistics column sits. The brush is read
 * once from the application's "Canvas" resource and shared by every instance.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.UI.Controls.ProcessControl.Helpers
{
    public class BackgroundAdorner : Adorner
    {
        private const double DebugStatisticsColumnWidth = 33;

        private static readonly Brush backgroundBrush;
        private readonly FrameworkElement adornedElement;

        public BackgroundAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            this.adornedElement = adornedElement;
        }

        static BackgroundAdorner()
        {
            backgroundBrush = (SolidColorBrush)Application.Current.Resources["Canvas"];
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Example: an element 40 high gives boxY 40 - 18 - 1 = 21, so both boxes span y 20 to
            // 40. The left box runs from x 0 to 133 - 102 = 31, and the right box covers the last
            // 33 pixels of the element's width.
            var boxY = AdornedElement.DesiredSize.Height - AdornerConstants.BoxHeight - 1;
            /* Left background box */
            drawingContext.DrawRectangle(backgroundBrush, null, new Rect(
                new Point(0, boxY - 1),
                new Point(AdornerConstants.BoxWidth - 102, boxY + AdornerConstants.BoxHeight + 1)));

            /* Right background box */
            drawingContext.DrawRectangle(backgroundBrush, null, new Rect(
                new Point(adornedElement.ActualWidth - DebugStatisticsColumnWidth, boxY - 1),
                new Point(adornedElement.ActualWidth, boxY + AdornerConstants.BoxHeight + 1)));
        }
    }
}
