/*
 * Disables the main window while a task runs and, if the task takes longer than 500 ms, shows a
 * busy window naming the component until it ends. Whether the task finishes, fails or wins the
 * race, the main window is enabled again and activated.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.UI.Windows.BusyWindow;

/// <summary>
/// Displays to the user that an action is taking place and so they should please wait.
/// </summary>
public partial class BusyWindow : CustomWindow
{
    [DllImport("user32")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    private const int GWL_STYLE = -16, WS_DISABLED = 0x08000000;
   
    private BusyWindow(string componentName)
    {
        DataContext = new BusyWindowViewModel(componentName);
        InitializeComponent();
        Owner = Application.Current.MainWindow;
    }

    internal static async Task ShowWhenTaskTakesLongAsync(string componentName, Task longRunningTask)
    {
        SetMainWindowEnabled(false);
        try
        {
            var delayCancel = new CancellationTokenSource();
            var delay = Task.Delay(500, delayCancel.Token);

            // Task.WhenAny returns whichever task finishes first, so getting the delay back means
            // the work is still running after 500 ms.
            if (await Task.WhenAny(delay, longRunningTask) == delay)
            {
                var busyWindow = new BusyWindow(componentName);
                busyWindow.Show();
                try
                {
                    await longRunningTask;
                }
                finally
                {
                    // Closing in finally removes the busy window even when the awaited task
                    // throws.
                    busyWindow.Close();
                }
            }
            else
            {
                delayCancel.Cancel();
            }
        }
        finally
        {
            SetMainWindowEnabled(true);
            FocusMainWindow();
        }
    }

    private static void FocusMainWindow() => Application.Current.MainWindow.Activate();

    private static void SetMainWindowEnabled(bool enabled)
    {
        var windowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
        // Clears the disabled bit and then sets it only when disabling, so other style bits stay.
        // For example, 0x14CF0000 becomes 0x1CCF0000.
        SetWindowLong(windowHandle, GWL_STYLE, (GetWindowLong(windowHandle, GWL_STYLE) & ~WS_DISABLED) | (enabled ? 0 : WS_DISABLED));
    }
}
