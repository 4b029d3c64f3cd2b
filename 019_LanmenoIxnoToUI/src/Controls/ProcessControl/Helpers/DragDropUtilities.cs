using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;

namespace Lanmeno.IxnoTo.UI.Controls.ProcessControl.Helpers
{
    /// <summary>
    /// Where a drop lands relative to the item under the mouse.
    /// </summary>
    internal enum RelativePosition
    {
        BeforeTarget,
        AfterTarget
    }

    internal static class DragDropUtilities
    {
        /// <summary>
        /// Before the target item when the mouse is over the upper half of its row, otherwise after
        /// it.
        /// </summary>
        public static RelativePosition GetDragPosition(IDropInfo dropInfo)
        {
            var element = dropInfo.VisualTarget.InputHitTest(dropInfo.DropPosition) as DependencyObject;
            if (element == null || ItemsControl.ContainerFromElement(null, element) is not FrameworkElement container)
                return RelativePosition.AfterTarget;

            var position = dropInfo.VisualTarget.TranslatePoint(dropInfo.DropPosition, container);
            return position.Y < container.ActualHeight / 2 ? RelativePosition.BeforeTarget : RelativePosition.AfterTarget;
        }
    }
}
