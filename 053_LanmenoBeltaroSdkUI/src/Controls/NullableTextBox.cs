namespace Lanmeno.Beltaro.Sdk.UI.Controls
{
    /// <summary>
    /// A watermark text box for a value that may be null; the designer sets it up with its own
    /// handling instead of the plain watermark one.
    /// </summary>
    public class NullableTextBox : WatermarkTextBox
    {
    }
}
