using System.Windows;

namespace Lanmeno.Beltaro.Sdk.UI.Controls
{
    /// <summary>
    /// A validator text box with a hint text; the designer shows <see cref="Watermark"/> over
    /// the box while it is empty and unfocused.
    /// </summary>
    public class WatermarkTextBox : ValidatorTextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(nameof(Watermark), typeof(string), typeof(WatermarkTextBox), new FrameworkPropertyMetadata(null));

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }
    }
}
