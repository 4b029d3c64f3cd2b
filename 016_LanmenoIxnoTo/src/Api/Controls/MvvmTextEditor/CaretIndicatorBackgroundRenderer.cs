/*
 * Draws a one-pixel black marker at the caret, spanning the height of its visual line, in the
 * editor's background layer beneath the text. The editor is held from construction and read on
 * each Draw call, and nothing is drawn while it has no document.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.Api.Controls.MvvmTextEditor
{
    public class CaretIndicatorBackgroundRenderer : IBackgroundRenderer
    {
        private readonly TextEditor textEditor;

        public CaretIndicatorBackgroundRenderer(TextEditor textEditor)
        {
            this.textEditor = textEditor;
        }

        public KnownLayer Layer => KnownLayer.Background;

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (textEditor.Document == null)
            {
                return;
            }
            // Visual lines must exist before the caret position can be mapped to visual
            // coordinates.
            textView.EnsureVisualLines();

            var topLeft = textEditor.TextArea.TextView.GetVisualPosition(textEditor.TextArea.Caret.Position, VisualYPosition.LineTop);
            var bottomRight = textEditor.TextArea.TextView.GetVisualPosition(textEditor.TextArea.Caret.Position, VisualYPosition.LineBottom);

            var pen = new Pen(Brushes.Black, 1);
            // Both corners share the caret's x, so the rectangle has zero width and draws as a
            // vertical line the height of the caret's line.
            var rect = new Rect(topLeft, bottomRight);

            // Creating a guideline set here so that the line is rendered in the center of the pixel, and thus look sharp
            double halfWidth = pen.Thickness / 2;
            var guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(rect.Left + halfWidth);
            guidelines.GuidelinesX.Add(rect.Right + halfWidth);
            guidelines.GuidelinesY.Add(rect.Top + halfWidth);
            guidelines.GuidelinesY.Add(rect.Bottom + halfWidth);

            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawRectangle(null, pen, rect);
            // Pop removes the guideline set so that later drawing on this context is not snapped
            // to it.
            drawingContext.Pop();
        }
    }
}
