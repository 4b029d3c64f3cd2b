using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Lanmeno.IxnoTo.Process.Controls.FlowDiagramControl
{
    /// <summary>
    /// Adorner class for designer items.
    /// </summary>
    internal class DesignerItemAdorner : Adorner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignerItemAdorner"/> class.
        /// </summary>
        /// <param name="designerItem">The designer item to adorn.</param>
        public DesignerItemAdorner(DesignerItem designerItem)
            : base(designerItem)
        {
            // Lets mouse input pass through to the adorned item.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering
        /// operations that are directed by the layout system. The rendering
        /// instructions for this element are not used directly when this
        /// method is invoked, and are instead preserved for later asynchronous
        /// use by layout and drawing.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific
        /// element. This context is provided to the layout system.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Sized from the item's last measure result, not from its arranged size.
            Size adornedElementSize = AdornedElement.DesiredSize;
            Rect borderRect = new Rect(adornedElementSize);

            // Filled with a brush of the item itself, so the highlight shows the item with a
            // rounded border and soft shadow.
            Rectangle rectangle = new Rectangle() {
                StrokeThickness = 1,
                Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B2B2B2")),
                Width = borderRect.Width,
                Height = borderRect.Height,
                Fill = new VisualBrush(AdornedElement) { TileMode = TileMode.None, Stretch = Stretch.None },
                Effect = new DropShadowEffect {
                    ShadowDepth = 0,
                    Color = (Color)ColorConverter.ConvertFromString("#999999"),
                    BlurRadius = 15
                },
            };
            rectangle.RadiusX = rectangle.RadiusY = 5;
            // The rectangle is not in the visual tree, so it is drawn through a brush, which also
            // renders its shadow effect.
            VisualBrush renderBrush = new VisualBrush(rectangle) { TileMode = TileMode.None, Stretch = Stretch.None };

            // Adds 10 on each side for the shadow. A 100x40 item gives a 120x60 rect at (-10,
            // -10), and the unstretched brush stays centred over the item.
            borderRect.Inflate(10, 10);

            drawingContext.DrawRectangle(renderBrush, null, borderRect);
        }
    }
}
