using System; 
using System.Linq; 
using System.Windows; 
using System.Windows.Controls; 
using System.Collections.Generic; 
using ICSharpCode.AvalonEdit; 
using ICSharpCode.AvalonEdit.Editing; 
using ICSharpCode.AvalonEdit.Rendering; 
 
namespace Lanmeno.IxnoTo.Api.Controls.MvvmTextEditor 
{ 
    /// <summary> 
    /// A text editor control that supports MVVM data-binding for the selection start, selection length and entered text. 
    /// </summary> 
    public class MvvmTextEditor : TextEditor, IDisposable 
    { 
        #region Caret Mappings 
 
        // Maps caret instances to the MvvmTextEditor instances that own them, so that the static caret and selection handlers 
        // can update the bound properties on the right editor. 
        private static readonly Dictionary<int, MvvmTextEditor> caretMappings = new Dictionary<int, MvvmTextEditor>(); 
 
        #endregion 
         
        #region Dependency Properties 
 
        /// <summary> 
        /// Bindable and settable version of the CaretOffset property. 
        /// </summary> 
        public static DependencyProperty BoundCaretOffsetProperty = DependencyProperty.Register("BoundCaretOffset", typeof(int), typeof(MvvmTextEditor),  
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BoundCaretOffsetChanged)); 
 
        /// <summary> 
        /// Bindable and settable version of the SelectionStart property. 
        /// </summary> 
        public static DependencyProperty BoundSelectionStartProperty = DependencyProperty.Register("BoundSelectionStart", typeof(int), typeof(MvvmTextEditor),  
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BoundSelectionStartChanged)); 
 
        /// <summary> 
        /// Bindable and settable version of the SelectionLength property. 
        /// </summary> 
        public static DependencyProperty BoundSelectionLengthProperty = DependencyProperty.Register("BoundSelectionLength", typeof(int), typeof(MvvmTextEditor),  
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BoundSelectionLengthChanged)); 
 
        /// <summary> 
        /// Bindable and settable version of the Text property. 
        /// </summary> 
        public static DependencyProperty BoundTextProperty = DependencyProperty.Register("BoundText", typeof(string), typeof(MvvmTextEditor),  
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BoundTextChanged)); 
 
        #endregion 
 
        #region Constructor, Destructor 
 
        /// <summary> 
        /// Create a new instance of the MvvmTextEditor class. 
        /// </summary> 
        public MvvmTextEditor() : base() 
        { 
            // Register a mapping from the caret instance to this MvvmTextEditor instance. 
            if (caretMappings.ContainsKey(TextArea.Caret.GetHashCode())) 
                caretMappings[TextArea.Caret.GetHashCode()] = this; 
            else 
                caretMappings.Add(TextArea.Caret.GetHashCode(), this); 
 
            // Link detection is off for both web and email addresses, so such text is shown as
            // plain text rather than as clickable links.
            Options.EnableHyperlinks = false; 
            Options.EnableEmailHyperlinks = false; 
 
            // The caret and selection handlers are static and find their editor through
            // caretMappings, so the mapping above has to exist before these events can fire.
            TextArea.Caret.PositionChanged += Caret_PositionChanged; 
            TextArea.SelectionChanged += TextArea_SelectionChanged; 
            // Typing pushes Text into BoundText. BoundTextChanged writes back only when the values
            // differ, which stops the two properties from updating each other in a loop.
            TextChanged += Editor_TextChanged; 
            GotFocus += Editor_GotFocus; 
            LostFocus += Editor_LostFocus; 
        } 
 
        /// <summary>
        /// Removes this editor from the static caretMappings dictionary so it is no longer
        /// referenced there, then detaches every handler attached in the constructor. The key is
        /// recomputed from the caret, so it must be the same caret instance that was registered.
        /// </summary>
        public void Dispose() 
        { 
            int caretHashCode = TextArea.Caret.GetHashCode(); 
            if (caretMappings.ContainsKey(caretHashCode))
                caretMappings.Remove(caretHashCode);

            TextArea.Caret.PositionChanged -= Caret_PositionChanged; 
            TextArea.SelectionChanged -= TextArea_SelectionChanged; 
            TextChanged -= Editor_TextChanged; 
            GotFocus -= Editor_GotFocus; 
            LostFocus -= Editor_LostFocus; 
        } 
 
        #endregion 
 
        #region Properties 
 
        /// <summary> 
        /// Indicates whether to draw the caret when the control doesn't have focus. 
        /// Set to true to have the caret drawn even when the text box is not focused (focus would switch somewhere else) 
        /// Set to false to leave the default behaviour of the text box (don't draw the caret when there is no focus) 
        /// </summary> 
        public bool ShowCaretWhenNotFocused { get; set; } 
 
        /// <summary> 
        /// MVVM Data-bindable version of the CaretOffset property. 
        /// </summary> 
        public int BoundCaretOffset 
        { 
            get { return (int)GetValue(BoundCaretOffsetProperty); } 
            set { SetValue(BoundCaretOffsetProperty, value); } 
        } 
 
        /// <summary> 
        /// MVVM Data-bindable version of the SelectionStart property. 
        /// </summary> 
        public int BoundSelectionStart 
        { 
            get { return (int)GetValue(BoundSelectionStartProperty); } 
            set { SetValue(BoundSelectionStartProperty, value); } 
        } 
 
        /// <summary> 
        /// MVVM Data-bindable version of the SelectionLength property. 
        /// </summary> 
        public int BoundSelectionLength 
        { 
            get { return (int)GetValue(BoundSelectionLengthProperty); } 
            set { SetValue(BoundSelectionLengthProperty, value); } 
        } 
 
        /// <summary> 
        /// MVVM Data-bindable version of the Text property from the parent TextEditor class. 
        /// </summary> 
        public string BoundText 
        { 
            get { return (string)GetValue(BoundTextProperty); } 
            set { SetValue(BoundTextProperty, value); } 
        } 
 
        #endregion 
 
        #region Selection Change and Property Bindings 
 
        /// <summary>
        /// CaretOffset is written only when it differs, so a value that Caret_PositionChanged has
        /// just pushed does not set the caret a second time.
        /// </summary>
        private static void BoundCaretOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) 
        { 
            MvvmTextEditor editor = obj as MvvmTextEditor; 
            if (editor != null && (int)e.NewValue != editor.CaretOffset) 
            { 
                editor.CaretOffset = (int)e.NewValue; 
            } 
        } 
 
        /// <summary>
        /// Caret events come from the caret rather than the editor, so the owning editor is looked
        /// up by the caret's hash code. A caret with no mapping, for example after Dispose, is
        /// ignored.
        /// </summary>
        private static void Caret_PositionChanged(object sender, EventArgs e) 
        { 
            // Update the bound caret offset and selection start from the editor that owns the caret. 
            Caret caret = sender as Caret; 
            MvvmTextEditor textEditor;
            if (caret != null && caretMappings.TryGetValue(caret.GetHashCode(), out textEditor))
            { 
                textEditor.BoundCaretOffset = textEditor.CaretOffset;
                textEditor.BoundSelectionStart = textEditor.SelectionStart;
            } 
        } 
 
        private static void BoundSelectionStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) 
        { 
            MvvmTextEditor editor = obj as MvvmTextEditor;
            if (editor != null && (int)e.NewValue != editor.SelectionStart) 
            { 
                editor.SelectionStart = (int)e.NewValue; 
            } 
        } 
 
        private static void BoundSelectionLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) 
        { 
            MvvmTextEditor editor = obj as MvvmTextEditor;
            if (editor != null && (int)e.NewValue != editor.SelectionLength) 
            { 
                editor.SelectionLength = (int)e.NewValue; 
            } 
        } 
 
        /// <summary>
        /// The text area carries no link back to this subclass, so the owner is found through the
        /// text area's caret, using the same mapping.
        /// </summary>
        private static void TextArea_SelectionChanged(object sender, EventArgs e) 
        { 
            // Update the bound selection start and length from the editor that owns the text area. 
            TextArea textArea = sender as TextArea; 
            MvvmTextEditor textEditor;
            if (textArea != null && caretMappings.TryGetValue(textArea.Caret.GetHashCode(), out textEditor))
            { 
                textEditor.BoundSelectionStart = textEditor.SelectionStart; 
                textEditor.BoundSelectionLength = textEditor.SelectionLength; 
            }   
        } 
 
        /// <summary>
        /// The comparison is by string value, so setting BoundText to the text already shown leaves
        /// the document untouched.
        /// </summary>
        private static void BoundTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) 
        { 
            MvvmTextEditor editor = obj as MvvmTextEditor;
            if (editor != null && (string)e.NewValue != editor.Text) 
            { 
                editor.Text = (string)e.NewValue; 
            } 
        } 
 
        private static void Editor_TextChanged(object sender, EventArgs e) 
        { 
            MvvmTextEditor editor = sender as MvvmTextEditor;
            if (editor != null)
            { 
                editor.BoundText = editor.Text; 
            } 
        } 
 
        /// <summary>
        /// While the editor is focused the caret is drawn normally, so the indicator added on
        /// LostFocus is removed here. SingleOrDefault throws if more than one indicator is
        /// registered, so each LostFocus must be paired with a GotFocus.
        /// </summary>
        private static void Editor_GotFocus(object sender, RoutedEventArgs e) 
        { 
            MvvmTextEditor editor = sender as MvvmTextEditor; 
            if (editor != null && editor.ShowCaretWhenNotFocused) 
            { 
                IBackgroundRenderer renderer = editor.TextArea.TextView.BackgroundRenderers.SingleOrDefault(r => r is CaretIndicatorBackgroundRenderer); 
                if (renderer != null) 
                { 
                    editor.TextArea.TextView.BackgroundRenderers.Remove(renderer); 
                    // The background layer is invalidated so the indicator disappears at once
                    // instead of on the next redraw.
                    editor.TextArea.TextView.InvalidateLayer(KnownLayer.Background); 
                } 
            } 
        } 
 
        /// <summary>
        /// Adds a CaretIndicatorBackgroundRenderer for this editor while it is unfocused. This
        /// happens only when ShowCaretWhenNotFocused is set.
        /// </summary>
        private static void Editor_LostFocus(object sender, RoutedEventArgs e) 
        { 
            MvvmTextEditor editor = sender as MvvmTextEditor; 
            if (editor != null && editor.ShowCaretWhenNotFocused) 
            { 
                editor.TextArea.TextView.BackgroundRenderers.Add(new CaretIndicatorBackgroundRenderer(editor)); 
                editor.TextArea.TextView.InvalidateLayer(KnownLayer.Background); 
            } 
        } 
 
        #endregion
    } 
} 
