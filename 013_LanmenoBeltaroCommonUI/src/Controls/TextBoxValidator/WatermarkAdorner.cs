/*
 * Draws a text element over a whole adorned element as a passive overlay. It ignores the layout
 * constraint and sizes itself, and its content, to the adorned element's rendered size. It exposes
 * one visual child, the presenter.
 */
namespace Lanmeno.Beltaro.Common.UI.Controls.TextBoxValidator
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Watermark adorner, used for adding a watermark overlay to TextBoxes.
    /// </summary>
    public class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter contentPresenter;

        public WatermarkAdorner(UIElement adornedElement, TextBlock watermark)
            : base(adornedElement)
        {
            // Lets clicks and focus pass through the overlay to the text box underneath.
            this.IsHitTestVisible = false;

            this.contentPresenter = new ContentPresenter
            {
                Content = watermark,
            };
        }

        /// <summary>
        /// One child is reported, and GetVisualChild returns the presenter whatever index is asked
        /// for.
        /// </summary>
        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return this.contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measures against the adorned element's size, not the given constraint, so the
            // overlay always matches the box.
            this.contentPresenter.Measure(this.AdornedElement.RenderSize);
            return this.AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
