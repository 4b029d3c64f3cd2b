/*
 * Wraps two inner editors, a masked one (passwordBox) and a plain one (textBox), behind a single
 * set of dependency properties, with maskButton switching which editor is shown. Text edits in
 * either editor flow into the Text property, and reading Text pushes the stored value back into
 * both editors, so they stay in step. The IsMasked change callback decides the starting mode.
 * After that, clicks on maskButton toggle visibility, and the attached IsPasswordVisible value on
 * that button records whether the plain editor is currently showing. Layout properties are
 * forwarded to both editors by their change callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.UI.Controls.SecretTextBoxControl
{
    /// <summary>
    /// Interaction logic for SecretTextBoxControl.xaml
    /// </summary>
    public partial class SecretTextBoxControl : UserControl
    {
        public SecretTextBoxControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Attached property registered with Button as owner and set only on maskButton here; true
        /// means the unmasked textBox is showing. Defaults to false.
        /// </summary>
        public static DependencyProperty IsPasswordVisibleProperty =
            DependencyProperty.RegisterAttached("IsPasswordVisible", typeof(bool), typeof(System.Windows.Controls.Button),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The change callback is what carries bound or externally set values into the inner
        /// editors, by reading the Text getter.
        /// </summary>
        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SecretTextBoxControl),
                new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                TextChanged));

        public static DependencyProperty IsMaskedProperty =
            DependencyProperty.Register("IsMasked", typeof(bool), typeof(SecretTextBoxControl),
                new FrameworkPropertyMetadata(default(bool),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsMaskedChanged));

        public static DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(SecretTextBoxControl),
                new FrameworkPropertyMetadata(default(bool),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, AcceptsReturnChanged));

        /// <summary>
        /// Defaults to 1, so both editors start single-line until a caller raises it.
        /// </summary>
        public static DependencyProperty MaxLinesProperty =
            DependencyProperty.Register("MaxLines", typeof(int), typeof(SecretTextBoxControl),
                new FrameworkPropertyMetadata(1,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MaxLinesChanged));

        public static DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(SecretTextBoxControl),
                new FrameworkPropertyMetadata(ScrollBarVisibility.Auto,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, VerticalScrollBarVisibilityChanged));

        /// <summary>
        /// Defaults to true, which leaves textBox with a transparent background.
        /// </summary>
        public static DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(SecretTextBoxControl),
                new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsValidChanged));

        public string Text
        {
            get
            {
                // The getter has side effects: it copies the stored value into both editors. Any
                // read of Text resynchronises them, including the comparison in TextChanged.
                var text = (string)GetValue(TextProperty);

                SetMaskedText(text);
                SetUnmaskedText(text);

                return text;
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        public bool IsMasked
        {
            get { return (bool)GetValue(IsMaskedProperty); }
            set
            {
                // Switches the visible editor before storing the value, so the UI changes even
                // when the value equals the current one and no change callback fires.
                ToggleMasking(value);
                SetValue(IsMaskedProperty, value);
            }
        }

        public bool AcceptsReturn
        {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public int MaxLines
        {
            get { return (int)GetValue(MaxLinesProperty); }
            set { SetValue(MaxLinesProperty, value); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        /// <summary>
        /// Only swaps which editor is visible; tooltips and maskButton state are handled by
        /// ShowPassword, HidePassword and IsMaskedChanged.
        /// </summary>
        private void ToggleMasking(bool masked)
        {
            if (masked)
            {
                this.passwordBox.Visibility = Visibility.Visible;
                this.textBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.passwordBox.Visibility = Visibility.Collapsed;
                this.textBox.Visibility = Visibility.Visible;
            }
        }

        public static void SetIsPasswordVisible(UIElement element, bool value)
        {
            element.SetValue(IsPasswordVisibleProperty, value);
        }

        public static bool GetIsPasswordVisible(UIElement element)
        {
            return (bool)element.GetValue(IsPasswordVisibleProperty);
        }

        private static void TextChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var target_ = target as SecretTextBoxControl;

            // By the time this runs, GetValue already returns the new value, so the comparison
            // normally finds them equal. Its real effect is the getter call, which syncs both
            // editors.
            if (target_ is SecretTextBoxControl && (string)args.NewValue != target_.Text)
            {
                target_.Text = (string)args.NewValue;
            }
        }

        private static void AcceptsReturnChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var acceptsReturn = (bool)args.NewValue;
            var target_ = (target as SecretTextBoxControl);

            if (target_ != null)
            {
                target_.textBox.AcceptsReturn = acceptsReturn;
                target_.passwordBox.AcceptsReturn = acceptsReturn;
                // Writing back the value just stored is not a change, so this does not re-enter
                // the callback. The same applies to the write-backs in the other callbacks.
                target_.AcceptsReturn = acceptsReturn;
            }
        }

        private static void MaxLinesChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var maxLines = (int)args.NewValue;
            var target_ = (target as SecretTextBoxControl);

            if (target_ != null)
            {
                target_.textBox.MaxLines = maxLines;
                target_.passwordBox.MaxLines = maxLines;
                target_.MaxLines = maxLines;
            }
        }

        private static void IsValidChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var isValid = (bool)args.NewValue;
            var target_ = target as SecretTextBoxControl;

            if (target_ != null)
            {
                // Only textBox is recoloured: transparent when valid, solid red (200, 0, 0) when
                // invalid. passwordBox keeps its own background.
                target_.textBox.Background = isValid ? new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)) : new SolidColorBrush(Color.FromRgb(200, 0, 0));
                target_.IsValid = isValid;
            }
        }

        private static void IsMaskedChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var target_ = target as SecretTextBoxControl;
            if (target_ is SecretTextBoxControl)
            {
                bool newValue = (bool)args.NewValue;
                // Masked mode starts hidden with the toggle button available. Unmasked mode shows
                // the plain editor and hides the button with Hidden rather than Collapsed, so its
                // layout space is kept.
                if (newValue)
                {
                    target_.HidePassword();
                    target_.maskButton.Visibility = Visibility.Visible;
                    // Resets the toggle state so the next click on maskButton reveals the text.
                    SetIsPasswordVisible(target_.maskButton, false);
                }
                else
                {
                    target_.ShowPassword();
                    target_.maskButton.Visibility = Visibility.Hidden;
                    SetIsPasswordVisible(target_.maskButton, true);
                }

                target_.IsMasked = newValue;
            }
        }

        private static void VerticalScrollBarVisibilityChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var verticalScrollBarVisibility = (ScrollBarVisibility)args.NewValue;
            var target_ = (target as SecretTextBoxControl);

            if (target_ != null)
            {
                target_.textBox.VerticalScrollBarVisibility = verticalScrollBarVisibility;
                target_.passwordBox.VerticalScrollBarVisibility = verticalScrollBarVisibility;
                target_.VerticalScrollBarVisibility = verticalScrollBarVisibility;
            }
        }

        private void ShowPassword()
        {
            // Tooltips on this control are enabled only while the text is revealed.
            ToolTipService.SetIsEnabled(this, true);
            ToggleMasking(false);
        }

        private void HidePassword()
        {
            ToolTipService.SetIsEnabled(this, false);
            ToggleMasking(true);
        }

        private void SetMaskedText(string text)
        {
            // The equality check stops an editor from being assigned its own text. Without it, the
            // assignment would raise TextChanged and start another round through the Text
            // property.
            if (this.passwordBox.Text != text)
            {
                this.passwordBox.Text = text;
            }
        }

        private void SetUnmaskedText(string text)
        {
            if (this.textBox.Text != text)
            {
                this.textBox.Text = text;
            }
        }

        private void passwordBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // maskButton is shown only while masked and non-empty. For example, clearing the text
            // collapses it, and typing "a" in masked mode shows it again.
            if (this.passwordBox.Text.Length > 0 && IsMasked)
            {
                this.maskButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.maskButton.Visibility = Visibility.Collapsed;
            }

            // Example: typing "ab" into passwordBox sets Text to "ab". The TextChanged callback
            // then reads Text, which copies "ab" into textBox. The resulting textBox event writes
            // "ab" again, which is no change, so the loop stops.
            this.Text = this.passwordBox.Text;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The cast assumes the handler is attached only to a TextBox; any other sender would
            // leave sent null.
            var sent = sender as TextBox;

            this.Text = sent.Text;
        }

        private void MaskButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.maskButton.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void MaskButton_Click(object sender, RoutedEventArgs e)
        {
            // The attached value on maskButton decides the direction of the toggle, so it must be
            // kept in step with each ShowPassword or HidePassword call.
            if (!GetIsPasswordVisible(this.maskButton))
            {
                this.ShowPassword();
                SetIsPasswordVisible(this.maskButton, true);
            }
            else
            {
                this.HidePassword();
                SetIsPasswordVisible(this.maskButton, false);

                // Focus goes back to the masked editor after hiding, so typing can continue
                // without another click.
                this.passwordBox.Focus();
            }
        }
    }
}
