/*
 * Wraps WPF Clipboard calls so that each one runs through the same retry routine. An operation is
 * tried up to twice, 500 ms apart, and its final failure is either turned into a default result or
 * rethrown. Void operations are adapted into value-returning ones so both kinds share that path.
 * When the clipboard cannot be opened, the user sees a message box naming the window that holds
 * it, found through user32 calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    /// <summary>
    /// Retry if the clipboard is locked (COMException - 0x800401D0 (CLIPBRD_E_CANT_OPEN))
    /// </summary>
    public static class ClipboardHelpers
    {
        /// <summary>
        /// Counts total attempts, not extra retries, so the loop in TryClipboardOperation runs the
        /// operation at most twice.
        /// </summary>
        private const int RetryCount = 2;
        /// <summary>
        /// Milliseconds slept on the calling thread after a failed first attempt, so a locked
        /// clipboard blocks the caller for at least this long.
        /// </summary>
        private const int RetryInterval = 500;

        public static void SetText(string text) =>
            TryClipboardOperation(() =>
            {
                Clipboard.SetText(text);
            });

        /// <summary>
        /// Yields false instead of throwing when the clipboard stays locked or the read runs out of
        /// memory, because false is the default for bool.
        /// </summary>
        public static bool ContainsText() =>
            TryClipboardOperation(() =>
            {
                return Clipboard.ContainsText();
            });

        /// <summary>
        /// Yields an empty string rather than null on the handled failures, through
        /// GetDefaultValue.
        /// </summary>
        public static string GetText() =>
            TryClipboardOperation(() =>
            {
                return Clipboard.GetText();
            });

        /// <summary>
        /// Yields null on the handled failures.
        /// </summary>
        public static object GetData(string format) =>
            TryClipboardOperation(() =>
            {
                return Clipboard.GetData(format);
            });

        public static void SetData(string format, object data) =>
            TryClipboardOperation(() =>
            {
                Clipboard.SetData(format, data);
            });

        public static void Clear() =>
            TryClipboardOperation(() =>
            {
                Clipboard.Clear();
            });

        private static void TryClipboardOperation(Action clipboardFunction)
        {
            // Adapts the action to a Func that returns null, so void operations get the same
            // retries and error handling. The null result is discarded.
            TryClipboardOperation(() =>
                {
                    clipboardFunction.Invoke();
                    return (object)null;
                });
        }

        private static T TryClipboardOperation<T>(Func<T> clipboardFunction)
        {
            // Incremented in each loop check. The first pass sees 0 and runs with 1, the second
            // sees 1 and runs with 2, and a third check would see 2 and stop.
            int currentRetry = 0;

            try
            {
                while (currentRetry++ < RetryCount)
                {
                    try
                    {
                        return clipboardFunction.Invoke();
                    }
                    catch
                    {
                        // Any exception, not only a clipboard lock, triggers one retry. On the
                        // second failure currentRetry equals RetryCount and the exception goes to
                        // the outer handlers.
                        if (currentRetry == RetryCount)
                        {
                            throw;
                        }
                        System.Threading.Thread.Sleep(RetryInterval);
                    }
                }
            }
            // Out of memory issues caused by AvalonEdit trying to access too much of clipboard contents. AvalonEdit only supports text and whitelisted formats.
            catch (OutOfMemoryException)
            {
                return GetDefaultValue<T>();
            }
            // The clipboard is being used by another application.
            catch (Exception ex)
            {
                if (ex is COMException evidence && evidence.ErrorCode == -2147221040) // 0x800401D0 (CLIPBRD_E_CANT_OPEN)
                {
                    // The owner is looked up only after both attempts have failed, so it names
                    // whichever window holds the clipboard at that moment.
                    string processInfo = GetLockedClipboardInfo();
                    MessageBox.Show($"Clipboard is locked by:{Environment.NewLine}{processInfo}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return GetDefaultValue<T>();

                }
                // Rethrows every exception other than the cannot-open COM error, keeping its
                // original stack trace.
                throw;
            }

            return GetDefaultValue<T>();
        }

        private static T GetDefaultValue<T>()
        {
            // Strings get String.Empty so GetText callers can use the result without a null check.
            // Every other type gets its default, for example false for bool and null for object.
            if (typeof(T) == typeof(string))
            {
                return (T)Convert.ChangeType(string.Empty, typeof(T));
            }
            else
            {
                return default(T);
            }
        }

        private static string GetLockedClipboardInfo()
        {
            // Returns the handle of the window that currently has the clipboard open; zero means
            // no such window is known.
            var hWnd = GetOpenClipboardWindow();
            if (hWnd == IntPtr.Zero)
            {
                return "Unknown";
            }

            // The returned thread id is ignored; only the out process id is used.
            GetWindowThreadProcessId(hWnd, out int processId);

            // The buffer is sized to the caption length plus one for the terminating null
            // character that GetWindowText writes.
            StringBuilder clsName = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            GetWindowText(hWnd, clsName, clsName.Capacity);

            return $"Process ID: {processId}, Window Caption: {clsName}";
        }


        [DllImport("user32.dll")]
        static extern IntPtr GetOpenClipboardWindow();


        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);


        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int GetWindowTextLength(IntPtr hWnd);


        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
    }
}
