namespace Lanmeno.Beltaro.Common.UI.Controls.TextBoxValidator
{
    /// <summary>
    /// Determines where to render a control.
    /// </summary>
    public enum IconPosition
    {
        /// <summary>
        /// The top right of the Control.
        /// </summary>
        Top,

        /// <summary>
        /// The middle right of the Control.
        /// </summary>
        Middle
    }
}
