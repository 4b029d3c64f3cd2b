using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.Process.Controls.FlowDiagramControl
{
    /// <summary>
    /// Adorner for the connection.
    /// </summary>
    public class ConnectionAdorner : Adorner
    {
        private static readonly SolidColorBrush adornerBrush;

        private static readonly Pen drawingPen;

        private const double rectWidth = 10;

        private const double rectHeight = 10;

        private Connection connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionAdorner"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public ConnectionAdorner(Connection connection)
            : base(connection)
        {
            // Lets mouse input pass through the highlight to the connection underneath, so
            // selecting and clicking still reach it.
            IsHitTestVisible = false;
            this.connection = connection;
        }

        static ConnectionAdorner()
        {
            adornerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CCCCCC"));
            // Frozen so the static brush and pen can be shared by every adorner instance; they
            // cannot be modified afterwards.
            adornerBrush.Freeze();

            drawingPen = new Pen(adornerBrush, 2);
            drawingPen.LineJoin = PenLineJoin.Round;
            drawingPen.StartLineCap = PenLineCap.Round;
            drawingPen.Freeze();
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations 
        /// that are directed by the layout system. 
        /// The rendering instructions for this element are not used directly when this 
        /// method is invoked, and are instead preserved for later asynchronous use by layout 
        /// and drawing.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing instructions for a specific element. This context is provided to the layout system.
        /// </param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Draw connection's path
            drawingContext.DrawGeometry(null, drawingPen, connection.StreamGeometry);

            // Draw arrow at the connection's end
            Style style = connection.FindResource("Arrow") as Style;
            Path path = new Path();
            path.Style = style;
            path.Fill = adornerBrush;
            // The arrow style is wrapped in a grid rotated to the sink angle, then painted through
            // a brush, so the arrowhead points along the connection's end.
            VisualBrush renderBrush = new VisualBrush(
                new Grid
                {
                    Children = { path },
                    LayoutTransform = new RotateTransform(connection.AnchorAngleSink)
                }) {
                TileMode = TileMode.None,
                Stretch = Stretch.Fill,
            };

            // A 10x10 square centred on the sink anchor, e.g. a sink at (100, 50) gives a square
            // from (95, 45) to (105, 55).
            Rect renderRect = new Rect(connection.AnchorPositionSink.X - rectWidth / 2, connection.AnchorPositionSink.Y - rectHeight / 2, rectWidth, rectHeight);
            drawingContext.DrawRectangle(renderBrush, null, renderRect);
        }
    }
}
