// Stand-in for ICSharpCode.AvalonEdit.TextEditor, TextEditorOptions and TextViewPosition (AvalonEdit,
// not served here): the editor control, its options and a text position. The editor holds a TextArea, whose TextBox keeps the text; Text, SelectionStart and SelectionLength are
// dependency properties, so they can be bound.

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextEditor),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register("SelectionStart", typeof(int), typeof(TextEditor),
            new FrameworkPropertyMetadata(0, OnSelectionPropertyChanged));

        public static readonly DependencyProperty SelectionLengthProperty = DependencyProperty.Register("SelectionLength", typeof(int), typeof(TextEditor),
            new FrameworkPropertyMetadata(0, OnSelectionPropertyChanged));

        public TextEditor()
        {
            TextArea = new TextArea();
            Content = TextArea;
            TextArea.TextBox.TextChanged += TextBox_TextChanged;
            TextArea.TextBox.SelectionChanged += TextBox_SelectionChanged;
        }

        /// <summary>
        /// Raised when the text has changed.
        /// </summary>
        public event EventHandler TextChanged;

        public TextArea TextArea { get; }

        public TextDocument Document => TextArea.Document;

        public TextEditorOptions Options { get; } = new TextEditorOptions();

        /// <summary>
        /// The highlighting definition; kept, but the plain text box shows no colours.
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int SelectionStart
        {
            get { return (int)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        public int SelectionLength
        {
            get { return (int)GetValue(SelectionLengthProperty); }
            set { SetValue(SelectionLengthProperty, value); }
        }

        public int CaretOffset
        {
            get { return TextArea.Caret.Offset; }
            set { TextArea.Caret.Offset = value; }
        }

        public int LineCount => Document.LineCount;

        /// <summary>
        /// The text position under a point given relative to the editor: the nearest character.
        /// </summary>
        public TextViewPosition? GetPositionFromPoint(Point point)
        {
            var textBox = TextArea.TextBox;
            var offset = Math.Max(0, textBox.GetCharacterIndexFromPoint(TranslatePoint(point, textBox), true));
            return Document.GetLocation(offset);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Focus given to the editor goes on to the text box that takes the typing.
            if (e.NewFocus == this)
            {
                TextArea.TextBox.Focus();
            }
        }

        private static void OnTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TextEditor)obj;
            var text = (string)e.NewValue ?? string.Empty;
            if (editor.TextArea.TextBox.Text != text)
            {
                editor.TextArea.TextBox.Text = text;
            }
        }

        private static void OnSelectionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TextEditor)obj;
            var textBox = editor.TextArea.TextBox;
            if (textBox.SelectionStart != editor.SelectionStart || textBox.SelectionLength != editor.SelectionLength)
            {
                textBox.Select(editor.SelectionStart, editor.SelectionLength);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetCurrentValue(TextProperty, TextArea.TextBox.Text);
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            SetCurrentValue(SelectionStartProperty, TextArea.TextBox.SelectionStart);
            SetCurrentValue(SelectionLengthProperty, TextArea.TextBox.SelectionLength);
        }
    }

    /// <summary>
    /// The editor's options. The plain text box makes no links, so the hyperlink options change nothing.
    /// </summary>
    public class TextEditorOptions
    {
        public bool EnableHyperlinks { get; set; } = true;

        public bool EnableEmailHyperlinks { get; set; } = true;
    }

    /// <summary>
    /// A line and column, both counted from 1.
    /// </summary>
    public struct TextViewPosition
    {
        public TextViewPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; set; }

        public int Column { get; set; }
    }
}
