// Stand-in for ICSharpCode.AvalonEdit.CodeCompletion.CompletionWindow, CompletionList and
// ICompletionData (AvalonEdit, not served here): a small window under the caret listing completions.
// Up/Down choose, Enter/Tab or a double click insert the chosen one over the text typed since
// StartOffset, Escape closes; typing selects the first entry that starts with the typed text.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public class CompletionWindow : Window
    {
        private readonly TextArea textArea;

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            WindowStyle = WindowStyle.None;
            ShowActivated = false;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.Height;
            MaxHeight = 300.0;
            Owner = GetWindow(textArea);
            Content = CompletionList;
            StartOffset = textArea.Caret.Offset;

            // The window opens under the caret.
            var caret = textArea.TextView.GetVisualPosition(textArea.Caret.Position, VisualYPosition.LineBottom);
            var source = PresentationSource.FromVisual(textArea);
            if (source != null)
            {
                var screenPoint = source.CompositionTarget.TransformFromDevice.Transform(textArea.TextView.PointToScreen(caret));
                Left = screenPoint.X;
                Top = screenPoint.Y;
            }

            textArea.PreviewKeyDown += TextArea_PreviewKeyDown;
            textArea.Caret.PositionChanged += Caret_PositionChanged;
            CompletionList.MouseDoubleClick += (sender, e) => Complete();
        }

        public CompletionList CompletionList { get; } = new CompletionList();

        /// <summary>
        /// Where the text that a completion replaces starts.
        /// </summary>
        public int StartOffset { get; set; }

        protected override void OnClosed(EventArgs e)
        {
            textArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
            textArea.Caret.PositionChanged -= Caret_PositionChanged;
            base.OnClosed(e);
        }

        private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var list = CompletionList;
            switch (e.Key)
            {
                case Key.Down:
                    list.SelectedIndex = Math.Min(list.SelectedIndex + 1, list.Items.Count - 1);
                    break;
                case Key.Up:
                    list.SelectedIndex = Math.Max(list.SelectedIndex - 1, 0);
                    break;
                case Key.Enter:
                case Key.Tab:
                    if (list.SelectedItem == null)
                    {
                        return;
                    }

                    Complete();
                    break;
                case Key.Escape:
                    Close();
                    break;
                default:
                    return;
            }

            list.ScrollIntoView(list.SelectedItem);
            e.Handled = true;
        }

        private void Caret_PositionChanged(object sender, EventArgs e)
        {
            var caretOffset = textArea.Caret.Offset;
            if (caretOffset < StartOffset)
            {
                Close();
                return;
            }

            var typed = textArea.Document.Text.Substring(StartOffset, caretOffset - StartOffset);
            var match = CompletionList.CompletionData.FirstOrDefault(data => data.Text.StartsWith(typed, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                CompletionList.SelectedItem = match;
                CompletionList.ScrollIntoView(match);
            }
        }

        private void Complete()
        {
            if (CompletionList.SelectedItem is ICompletionData data)
            {
                var caretOffset = textArea.Caret.Offset;
                Close();
                data.Complete(textArea, new TextSegment(StartOffset, Math.Max(caretOffset - StartOffset, 0)), EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The list of a completion window.
    /// </summary>
    public class CompletionList : ListBox
    {
        public CompletionList()
        {
            ItemsSource = CompletionData;
            DisplayMemberPath = nameof(ICompletionData.Content);
            Focusable = false;
        }

        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();
    }

    /// <summary>
    /// An entry of a completion list.
    /// </summary>
    public interface ICompletionData
    {
        object Content { get; }

        object Description { get; }

        ImageSource Image { get; }

        double Priority { get; }

        string Text { get; }

        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }
}
