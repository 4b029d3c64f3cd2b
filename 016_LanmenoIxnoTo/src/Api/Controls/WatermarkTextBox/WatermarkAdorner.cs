/*
 * Draws watermark text over an adorned element as a single left-padded, vertically centred
 * TextBlock hosted in a ContentPresenter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.Api.Controls.WatermarkTextBox
{
    internal class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter contentPresenter;

        public WatermarkAdorner(UIElement adornedElement, string watermarkText) : base(adornedElement)
        {
            // Not hit-testable, so clicks fall through the watermark to the element beneath it.
            IsHitTestVisible = false;
            contentPresenter = new ContentPresenter();
            var textBlock = new TextBlock(){ Text = watermarkText, Padding = new Thickness(5, 0, 0, 0), Cursor = System.Windows.Input.Cursors.IBeam };
            // FindResource throws when the application has no resource with this key, and a
            // resource that is not a Brush leaves Foreground null.
            textBlock.Foreground = Application.Current.FindResource("InputFieldPlaceHolderAndDisabledText") as System.Windows.Media.Brush;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            contentPresenter.Content = textBlock;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The size comes from the adorned element's RenderSize rather than the constraint, so
            // the watermark covers the whole element.
            contentPresenter.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
