using Lanmeno.Beltaro.Common.UI.Helpers;

namespace Lanmeno.Beltaro.Common.UI.Controls.TextBoxValidator
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// An <see cref="Adorner"/> which adorns an <see cref="UIElement"/> with a given <see cref="ContentControl"/>
    /// on the right side of the element.
    /// </summary>
    public class ErrorIconAdorner : Adorner
    {
        /// <summary>
        /// Shifts the icon left from the viewport's right edge so it sits inside the box. For
        /// example, a viewport of 200 with padding 2 and 2 gives x = 192.
        /// </summary>
        private const int xPointOffset = 12;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorIconAdorner"/> class.
        /// </summary>
        /// <param name="textBoxToBeAdorned">The control to be adorned.</param>
        /// <param name="errorIconContentControl">The <see cref="ContentControl"/> to be rendered in the adorner.</param>
        /// <param name="iconPosition">The position of where to render the icon in the adorner.</param>
        public ErrorIconAdorner(
            TextBoxValidator textBoxToBeAdorned,
            ContentControl errorIconContentControl,
            IconPosition iconPosition)
            : base(textBoxToBeAdorned)
        {
            // The collection is owned by this adorner, so the presenter added to it becomes the
            // adorner's only visual child. VisualChildrenCount and GetVisualChild both read from
            // this collection.
            this.visuals = new VisualCollection(this);
            this.adorningContentPresenter = new ContentPresenter();
            this.Content = errorIconContentControl;
            this.IconPosition = iconPosition;
            this.visuals.Add(this.adorningContentPresenter);
        }

        private VisualCollection visuals;

        private ContentPresenter adorningContentPresenter;

        /// <summary>
        /// Implements any custom measuring behavior for the adorner.
        /// </summary>
        /// <param name="constraint">A size to constrain the adorner to.</param>
        /// <returns>A <see cref="Size"/> object representing the amount of layout space needed by the adorner.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The desired size is the icon's own measured size, which CalculateY uses to centre
            // it.
            this.adorningContentPresenter.Measure(constraint);
            return this.adorningContentPresenter.DesiredSize;
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a
        /// <see cref="FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">
        /// The final area within the parent that this object should use to arrange itself and its children.
        /// </param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The position is recomputed on every arrange, so the icon follows viewport and
            // padding changes.
            double x = this.CalculateX();
            double y = this.CalculateY();

            // Only the x and y offsets position the icon. Width and height are the full final
            // size, starting from that offset.
            this.adorningContentPresenter.Arrange(new Rect(x, y, finalSize.Width, finalSize.Height));

            return this.adorningContentPresenter.RenderSize;
        }

        /// <summary>
        /// When overridden in a derived class, returns a child at the specified index from a collection of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>The requested child element. This should not return null; if the provided index is out of range,
        /// an exception is thrown.</returns>
        protected override Visual GetVisualChild(int index)
        {
            return this.visuals[index];
        }

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        /// <returns>The number of visual child elements for this element.</returns>
        protected override int VisualChildrenCount
        {
            get
            {
                return this.visuals.Count;
            }
        }

        /// <summary>
        /// Gets or sets the content of the ErrorIconAdorner
        /// </summary>
        public object Content
        {
            get
            {
                return this.adorningContentPresenter.Content;
            }

            set
            {
                this.adorningContentPresenter.Content = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="IconPosition"/> of where to render the control.
        /// </summary>
        public IconPosition IconPosition { get; private set; }

        private double CalculateX()
        {
            // ViewportWidth is the scroll area's inner width, so the icon lines up with the
            // visible text region.
            ScrollViewer control = UIHelpers.FindChild<ScrollViewer>(this.AdornedElement);
            var padding = (Thickness)AdornedElement.GetValue(Control.PaddingProperty);
            return control.ViewportWidth + padding.Left + padding.Right - xPointOffset;
        }

        /// <summary>
        /// Top places the icon 3 px below the top edge. Middle centres it using the height measured
        /// in MeasureOverride. For example, a 30 px box with an 18 px icon gives y = 15 - 9 = 6.
        /// </summary>
        private double CalculateY()
        {
            var renderSize = new Rect(this.AdornedElement.RenderSize);

            if (this.IconPosition == IconPosition.Top)
            {
                return renderSize.Top + 3.0;
            }
            else
            {
                return renderSize.Top + renderSize.Height / 2.0 - this.adorningContentPresenter.DesiredSize.Height / 2.0;
            }
        }
    }
}
