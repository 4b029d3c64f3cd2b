using System;
using System.Windows;
using System.Windows.Threading;

namespace Lanmeno.IxnoTo.UI.Windows.EmptyEventAnimation
{
    /// <summary>
    /// Opens the hint windows that show the user what to do next.
    /// </summary>
    internal static class AnimationPopupHandler
    {
        /// <summary>
        /// Opens the window made by <paramref name="createWindow"/>, owned by the main window, once
        /// the user interface is idle; does nothing when <paramref name="open"/> is false.
        /// </summary>
        public static void OpenAnimation(bool open, Func<Window, Window> createWindow)
        {
            if (!open)
                return;

            Application.Current.Dispatcher.BeginInvoke(() => createWindow(Application.Current.MainWindow).Show(), DispatcherPriority.ApplicationIdle);
        }
    }
}
