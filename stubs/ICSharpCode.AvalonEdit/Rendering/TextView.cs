// Stand-in for ICSharpCode.AvalonEdit.Rendering.TextView, IBackgroundRenderer, KnownLayer and
// VisualYPosition (AvalonEdit, not served here): the layer drawn over a text area's TextBox, where
// background renderers draw, and the visual position of a text position.

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class TextView : FrameworkElement
    {
        private readonly TextArea textArea;

        internal TextView(TextArea textArea)
        {
            this.textArea = textArea;
            // The view only draws: the mouse goes through to the text box below.
            IsHitTestVisible = false;
            BackgroundRenderers.CollectionChanged += (sender, e) => InvalidateVisual();
            textArea.TextBox.SelectionChanged += (sender, e) => InvalidateVisual();
            textArea.TextBox.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((sender, e) => InvalidateVisual()));
        }

        public ObservableCollection<IBackgroundRenderer> BackgroundRenderers { get; } = new ObservableCollection<IBackgroundRenderer>();

        /// <summary>
        /// Brings the text box's layout up to date, so that positions can be mapped.
        /// </summary>
        public void EnsureVisualLines()
        {
            textArea.TextBox.UpdateLayout();
        }

        /// <summary>
        /// The point, relative to this view, at the left of a text position at the top or bottom of its line.
        /// </summary>
        public Point GetVisualPosition(TextViewPosition position, VisualYPosition yPositionMode)
        {
            var textBox = textArea.TextBox;
            var rect = textBox.GetRectFromCharacterIndex(textArea.Document.GetOffset(position.Line, position.Column));
            if (rect.IsEmpty)
            {
                return new Point();
            }

            var point = new Point(rect.Left, yPositionMode == VisualYPosition.LineTop ? rect.Top : rect.Bottom);
            return textBox.TranslatePoint(point, this);
        }

        /// <summary>
        /// Draws the layer again. All renderers draw on one layer here.
        /// </summary>
        public void InvalidateLayer(KnownLayer knownLayer)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            foreach (var renderer in BackgroundRenderers)
            {
                renderer.Draw(this, drawingContext);
            }
        }
    }

    /// <summary>
    /// Draws on a layer of a text view.
    /// </summary>
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }

        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>
    /// The layers of a text view.
    /// </summary>
    public enum KnownLayer
    {
        Background
    }

    /// <summary>
    /// Which height of a line a visual position is taken at.
    /// </summary>
    public enum VisualYPosition
    {
        LineTop,
        LineBottom
    }
}
