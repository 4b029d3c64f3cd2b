// Stand-in for ICSharpCode.AvalonEdit.Document.TextDocument and ISegment (AvalonEdit, not served here):
// the text of an editor, kept by the text area's TextBox, with line/column offsets and replacing.

using System;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        private readonly TextBox textBox;

        internal TextDocument(TextBox textBox)
        {
            this.textBox = textBox;
        }

        internal string Text => textBox.Text;

        internal int LineCount => Text.Split('\n').Length;

        /// <summary>
        /// The offset of a line and column, both counted from 1; a column past the line's end gives the end.
        /// </summary>
        public int GetOffset(int line, int column)
        {
            var text = Text;
            var lineStart = 0;
            for (var current = 1; current < line; current++)
            {
                var lineEnd = text.IndexOf('\n', lineStart);
                if (lineEnd < 0)
                {
                    break;
                }

                lineStart = lineEnd + 1;
            }

            var end = text.IndexOf('\n', lineStart);
            if (end < 0)
            {
                end = text.Length;
            }

            return Math.Min(lineStart + Math.Max(column, 1) - 1, end);
        }

        /// <summary>
        /// The line and column, both counted from 1, of an offset.
        /// </summary>
        internal TextViewPosition GetLocation(int offset)
        {
            var text = Text;
            offset = Math.Min(offset, text.Length);
            var lineStart = offset == 0 ? 0 : text.LastIndexOf('\n', offset - 1) + 1;

            var line = 1;
            for (var i = 0; i < lineStart; i++)
            {
                if (text[i] == '\n')
                {
                    line++;
                }
            }

            return new TextViewPosition(line, offset - lineStart + 1);
        }

        /// <summary>
        /// Replaces the text of a segment, leaving the caret after the new text.
        /// </summary>
        public void Replace(ISegment segment, string text)
        {
            textBox.Select(segment.Offset, segment.Length);
            textBox.SelectedText = text;
            textBox.Select(segment.Offset + text.Length, 0);
        }
    }

    /// <summary>
    /// A part of a document: its start offset and length.
    /// </summary>
    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }
    }

    internal class TextSegment : ISegment
    {
        public TextSegment(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }

        public int Length { get; }
    }
}
