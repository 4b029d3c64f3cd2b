using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.UI.Portal.LoginWindow
{
    /// <summary>
    /// Shows the portal's login page. The login is done when the portal sends the page on to the
    /// callback address.
    /// </summary>
    internal sealed class PortalLoginWindow : Window
    {
        private readonly WebBrowser browser = new();

        public PortalLoginWindow(string loginUrl, string authCallbackUrl)
        {
            Title = "Portal Login";
            Width = 600;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
            Content = browser;

            browser.Navigating += (sender, args) =>
            {
                if (args.Uri != null && args.Uri.AbsoluteUri.StartsWith(authCallbackUrl, StringComparison.OrdinalIgnoreCase))
                {
                    args.Cancel = true;
                    LoginStatus = LoginStatus.LoginSuccessful;
                    Close();
                }
            };
            browser.Navigate(loginUrl);
        }

        public LoginStatus LoginStatus { get; private set; } = LoginStatus.LoginNotCompleted;

        public void EndWebViewSession() => browser.Dispose();
    }
}
