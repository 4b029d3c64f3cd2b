using System.Diagnostics;

namespace Lanmeno.IxnoTo.UI.Helpers
{
    /// <summary>
    /// Opens web pages in the user's browser.
    /// </summary>
    internal static class WebHelper
    {
        public static void DisplayHelp(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
