/*
 * Holds shared pixel sizes for adorners drawn over process tree rows; BackgroundAdorner places its
 * boxes using BoxWidth and BoxHeight.
 */
namespace Lanmeno.IxnoTo.UI.Controls.ProcessControl.Helpers
{
    internal class AdornerConstants
    {
        public const double BreakpointColumnTemplateWidth = 24;
        public const double TreeListViewItemIndentationOffset = 6;
        public const double IndentWidth = 20;
        public const double ToggleButtonOffset = 15;
        public const double BoxWidth = 133;
        public const double BoxHeight = 18;
    }
}
