/*
 * Represents one entry in an AvalonEdit completion list. The same text is shown as the entry's
 * content and, when the entry is chosen, written into the document over the segment the completion
 * window was replacing.
 */
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace Lanmeno.IxnoTo.Api.Editors.ExpressionEditor
{
    class ExpressionCompletionData : ICompletionData
    {
        public ExpressionCompletionData(string text, string description = null)
        {
            Content = Text = text;
            Description = description;
        }

        public object Content { get; private set; }

        public object Description { get; private set; }

        /// <summary>
        /// Image and Priority are never assigned, so they stay null and 0.
        /// </summary>
        public ImageSource Image { get; }

        public double Priority { get; }

        public string Text { get; private set; }

        public void Complete(TextArea textArea, ISegment completionSegment, System.EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, Text);
        }
    }
}
