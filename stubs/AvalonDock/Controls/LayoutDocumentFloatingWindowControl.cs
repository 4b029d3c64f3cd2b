// Stand-in for AvalonDock.Controls.LayoutDocumentFloatingWindowControl (AvalonDock, not served here):
// the window of a floating document group. This stand-in floats nothing, so the docking manager's
// FloatingWindows is always empty.

using System.Windows;
using AvalonDock.Layout;

namespace AvalonDock.Controls
{
    public class LayoutDocumentFloatingWindowControl : Window
    {
        public LayoutDocumentFloatingWindowControl(LayoutDocumentFloatingWindow model)
        {
            Model = model;
        }

        public LayoutElement Model { get; }
    }
}
