using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.UI.Windows.ProgressWindow
{
    /// <summary>
    /// Shows the progress messages of a long task while it runs and lets the user cancel it. The
    /// window opens when it is created and closes when it is disposed.
    /// </summary>
    internal sealed class ProgressWindow : Window, IProgress<string>, IDisposable
    {
        private readonly CancellationTokenSource cancellation = new();
        private readonly TextBlock message = new() { TextWrapping = TextWrapping.Wrap, MinWidth = 300, Margin = new Thickness(0, 0, 0, 10) };

        public ProgressWindow()
        {
            Title = "Please wait";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            if (Application.Current.MainWindow?.IsLoaded == true)
                Owner = Application.Current.MainWindow;

            var cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };
            cancelButton.Click += (sender, args) => cancellation.Cancel();

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(message);
            panel.Children.Add(cancelButton);
            Content = panel;

            Show();
        }

        /// <summary>
        /// Receives the task's progress messages (the window itself; a task may hide it while it
        /// asks the user something).
        /// </summary>
        public IProgress<string> Progress => this;

        /// <summary>
        /// Cancelled when the user presses Cancel.
        /// </summary>
        public CancellationToken Token => cancellation.Token;

        public void Report(string value)
        {
            Dispatcher.BeginInvoke(() => message.Text = value);
        }

        public void Dispose()
        {
            Close();
            cancellation.Dispose();
        }
    }
}
