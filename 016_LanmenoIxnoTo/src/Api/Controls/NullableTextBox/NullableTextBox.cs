using System.Windows;

namespace Lanmeno.IxnoTo.Api.Controls.NullableTextBox
{
    /// <summary>
    /// Sets up a nullable text box: an empty box stands for a null value, so it shows the
    /// watermark, "null" unless the box names its own, while empty and unfocused.
    /// </summary>
    internal class NullableTextBox
    {
        private const string NullText = "null";

        public NullableTextBox(Sdk.UI.Controls.NullableTextBox nullableTextBox)
        {
            // Registered before the watermark handlers, so the text is in place when Loaded
            // adds the watermark.
            nullableTextBox.Loaded += NullableTextBox_Loaded;
            new WatermarkTextBox.WatermarkTextBox(nullableTextBox);
        }

        private static void NullableTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var nullableTextBox = (Sdk.UI.Controls.NullableTextBox)sender;
            if (string.IsNullOrEmpty(nullableTextBox.Watermark))
                nullableTextBox.Watermark = NullText;
        }
    }
}
