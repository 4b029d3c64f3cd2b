/*
 * Shows a WatermarkAdorner on an SDK WatermarkTextBox while it is empty and unfocused, and removes
 * it when the box gets focus or text. The constructor subscribes handlers to the box's events, and
 * Loaded and LostFocus share one handler that adds the adorner to an empty, unfocused box. For
 * example, an empty box that loads shows the watermark, loses it on focus, and gets it back on
 * losing focus if it is still empty.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lanmeno.IxnoTo.Api.Controls.WatermarkTextBox
{
    internal class WatermarkTextBox
    {
        public WatermarkTextBox(Sdk.UI.Controls.WatermarkTextBox watermarkTextBox) 
        {
            watermarkTextBox.IsVisibleChanged += WatermarkTextBox_IsVisibleChanged;
            watermarkTextBox.Loaded += WatermarkTextBox_Loaded;
            watermarkTextBox.GotFocus += WatermarkTextBox_GotFocus;
            // LostFocus reuses the Loaded handler: once focus has left, IsFocused is false, so an
            // empty box gets its watermark again.
            watermarkTextBox.LostFocus += WatermarkTextBox_Loaded;
            watermarkTextBox.TextChanged += WatermarkTextBox_TextChanged;
        }

        private static void WatermarkTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var watermarkTextBox = (Sdk.UI.Controls.WatermarkTextBox)sender;

            if (watermarkTextBox.IsFocused)
                RemoveAdorner(watermarkTextBox);
            else if (TextBoxIsEmpty(watermarkTextBox))
                AddAdorner(watermarkTextBox);
        }

        private static void WatermarkTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var watermarkTextBox = (Sdk.UI.Controls.WatermarkTextBox)sender;

            if (TextBoxIsEmpty(watermarkTextBox))
                RemoveAdorner(watermarkTextBox);
        }

        private static void WatermarkTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var watermarkTextBox = (Sdk.UI.Controls.WatermarkTextBox)sender;

            // Only non-empty text removes the adorner; clearing the text does not add it back
            // until the box loses focus or loads again.
            if (!TextBoxIsEmpty(watermarkTextBox))
                RemoveAdorner(watermarkTextBox);
        }

        private void WatermarkTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var watermarkTextBox = (Sdk.UI.Controls.WatermarkTextBox)sender;
            var watermarkAdorner = AdornerLayer.GetAdornerLayer(watermarkTextBox)?.GetAdorners(watermarkTextBox)?.OfType<WatermarkAdorner>().FirstOrDefault();
            if (watermarkAdorner != null)
                watermarkAdorner.Visibility = watermarkTextBox.IsVisible ? Visibility.Visible : Visibility.Hidden;
        }

        private static bool TextBoxIsEmpty(Sdk.UI.Controls.WatermarkTextBox watermarkTextBox)
        {
            return string.IsNullOrEmpty(watermarkTextBox.Text);
        }

        private static void AddAdorner(Sdk.UI.Controls.WatermarkTextBox watermarkTextBox)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(watermarkTextBox);
            // GetAdornerLayer returns null when there is no adorner layer above the box, and then
            // nothing is added.
            adornerLayer?.Add(new WatermarkAdorner(watermarkTextBox, watermarkTextBox.Watermark));
        }

        private static void RemoveAdorner(Sdk.UI.Controls.WatermarkTextBox watermarkTextBox)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(watermarkTextBox);
            var watermarkAdorner = adornerLayer?.GetAdorners(watermarkTextBox)?.OfType<WatermarkAdorner>().FirstOrDefault();
            if (watermarkAdorner != null)
                adornerLayer.Remove(watermarkAdorner);
        }
    }
}
