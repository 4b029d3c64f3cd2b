/*
 * Wraps an SDK text box by its runtime type: a nullable box gets a NullableTextBox, a watermark
 * box a WatermarkTextBox, and other boxes are left alone. The wrapper object is not kept, so any
 * effect comes from its constructor.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Api.Controls.NullableTextBox;
using Lanmeno.IxnoTo.Api.Controls.WatermarkTextBox;
using Lanmeno.Beltaro.Sdk.UI.Controls;

namespace Lanmeno.IxnoTo.Api.Controls
{
    class SdkUITextBoxControlFactory
    {
        public static void Initialize(TextBox textBox)
        {
            if (textBox is Lanmeno.Beltaro.Sdk.UI.Controls.NullableTextBox nullableTextBox)
            {
                new NullableTextBox.NullableTextBox(nullableTextBox);
                return;
            }
            if (textBox is Lanmeno.Beltaro.Sdk.UI.Controls.WatermarkTextBox watermarkTextBox)
            {
                new WatermarkTextBox.WatermarkTextBox(watermarkTextBox);
            }
        }
    }
}
