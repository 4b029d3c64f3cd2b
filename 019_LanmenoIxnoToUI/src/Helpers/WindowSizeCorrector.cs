using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Lanmeno.IxnoTo.UI.Helpers
{
    /// <summary>
    /// Keeps a window without the standard frame inside the monitor's work area when it is
    /// maximized, so it does not cover the task bar.
    /// </summary>
    internal sealed class WindowSizeCorrector
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        private readonly Window window;

        public WindowSizeCorrector(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// The window procedure hook: answers WM_GETMINMAXINFO with the work area of the monitor
        /// the window is on.
        /// </summary>
        public IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                var minMaxInfo = Marshal.PtrToStructure<MINMAXINFO>(lParam);
                IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

                if (monitor != IntPtr.Zero)
                {
                    var monitorInfo = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
                    GetMonitorInfo(monitor, ref monitorInfo);
                    RECT workArea = monitorInfo.rcWork, monitorArea = monitorInfo.rcMonitor;

                    minMaxInfo.ptMaxPosition.X = Math.Abs(workArea.Left - monitorArea.Left);
                    minMaxInfo.ptMaxPosition.Y = Math.Abs(workArea.Top - monitorArea.Top);
                    minMaxInfo.ptMaxSize.X = Math.Abs(workArea.Right - workArea.Left);
                    minMaxInfo.ptMaxSize.Y = Math.Abs(workArea.Bottom - workArea.Top);
                    minMaxInfo.ptMinTrackSize.X = (int)window.MinWidth;
                    minMaxInfo.ptMinTrackSize.Y = (int)window.MinHeight;
                }

                Marshal.StructureToPtr(minMaxInfo, lParam, true);
                handled = true;
            }

            return IntPtr.Zero;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO monitorInfo);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }
    }
}
