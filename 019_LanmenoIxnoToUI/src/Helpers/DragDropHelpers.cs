using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;

namespace Lanmeno.IxnoTo.UI.Helpers
{
    /// <summary>
    /// Reads what a drag and drop carries.
    /// </summary>
    internal static class DragDropHelpers
    {
        /// <summary>
        /// The mouse button that drags: the right one while it is held, otherwise the left one.
        /// </summary>
        public static MouseButton GetDragButton(IDropInfo dropInfo)
        {
            return dropInfo.KeyStates.HasFlag(DragDropKeyStates.RightMouseButton) ? MouseButton.Right : MouseButton.Left;
        }

        /// <summary>
        /// Gets the dragged value of type <typeparamref name="T"/> from a data object, for
        /// example one dragged in from another designer window.
        /// </summary>
        public static bool GetDragDropData<T>(DataObject dataObject, out T data)
        {
            if (dataObject.GetDataPresent(typeof(T)))
            {
                data = (T)dataObject.GetData(typeof(T));
                return true;
            }

            data = default;
            return false;
        }
    }
}
