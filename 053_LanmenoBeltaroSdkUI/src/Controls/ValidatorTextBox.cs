using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanmeno.Beltaro.Sdk.UI.Controls
{
    /// <summary>
    /// A text box that shows whether its value is valid: while <see cref="IsValid"/> is false it
    /// has a red border and <see cref="ValidationMessage"/> as its tooltip. Every new box is
    /// handed to <see cref="Initialize"/>, through which the designer sets up the SDK's boxes.
    /// </summary>
    public class ValidatorTextBox : TextBox
    {
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register(nameof(IsValid), typeof(bool), typeof(ValidatorTextBox), new FrameworkPropertyMetadata(true, OnValidationChanged));

        public static readonly DependencyProperty ValidationMessageProperty =
            DependencyProperty.Register(nameof(ValidationMessage), typeof(string), typeof(ValidatorTextBox), new FrameworkPropertyMetadata(null, OnValidationChanged));

        /// <summary>
        /// Set by the designer; called from the constructor of every box, derived boxes included.
        /// </summary>
        public static Action<TextBox> Initialize { get; set; }

        public ValidatorTextBox()
        {
            Initialize?.Invoke(this);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public string ValidationMessage
        {
            get => (string)GetValue(ValidationMessageProperty);
            set => SetValue(ValidationMessageProperty, value);
        }

        private static void OnValidationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (ValidatorTextBox)d;
            if (textBox.IsValid)
            {
                textBox.ClearValue(BorderBrushProperty);
                textBox.ClearValue(ToolTipProperty);
            }
            else
            {
                textBox.BorderBrush = Brushes.Red;
                textBox.ToolTip = textBox.ValidationMessage;
            }
        }
    }
}
