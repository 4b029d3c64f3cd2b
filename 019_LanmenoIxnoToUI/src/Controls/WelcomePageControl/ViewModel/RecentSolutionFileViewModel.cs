using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.UI.Windows.ProgressWindow;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.Controls.WelcomePageControl.ViewModel
{
    /// <summary>
    /// Model for a recent solution file.
    /// </summary>
    internal sealed class RecentSolutionFileViewModel
    {
        private readonly MainViewController controller;
        
        /// <summary>
        /// The name of the solution.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The path of the solution file.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Command to open solution
        /// </summary>
        public ICommand Open { get; }
        
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="recentSolutionFilePath">Recent solution path</param>
        /// <param name="controller">Controller</param>
        public RecentSolutionFileViewModel(string recentSolutionFilePath, MainViewController controller)
        {
            Name = System.IO.Path.GetFileNameWithoutExtension(recentSolutionFilePath);
            Path = recentSolutionFilePath;
            Open = new DelegateCommand(async () => await OpenSolutionAsync());
            this.controller = controller;
        }

        /// <summary>
        /// Event raised when we find the solution file to be missing.
        /// </summary>
        public event EventHandler SolutionFileNotFound;

        /// <summary>
        /// A missing file is checked first, so stale entries are reported and removed even while a
        /// solution is loaded.
        /// </summary>
        private async Task OpenSolutionAsync()
        {
            // If the file does not exist, don't open the solution.
            if (!File.Exists(Path))
            {
                // The message box is modal and owned by the main window, so the entry is removed
                // only after the user dismisses it.
                MessageBox.Show(
                    Application.Current.MainWindow,
                    "The solution file [" + Path + "] does not exist.",
                    "Open Solution",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                // Notify that the solution file has not been found.
                SolutionFileNotFound?.Invoke(this, EventArgs.Empty);

                // Returning here leaves the controller untouched; the event handler may already
                // have removed this entry from its list.
                return;
            }

            // Opening while a solution is loaded is treated as a broken precondition rather than a
            // user error, so it throws instead of showing a message.
            if (controller.UIController.IsSolutionLoaded)
            {
                // This should never happen, as this command is not valid when a solution is already open.
                throw new Exception("Can only open solution when all other solutions are closed.");
            }
            else
            {
                try
                {
                    // The progress window is disposed when the load finishes, fails or is
                    // cancelled, because the using declaration ends with the try block.
                    using var progressWindow = new ProgressWindow();

                    // The window's token lets the user cancel; cancellation surfaces as
                    // OperationCanceledException and is swallowed silently, while other failures
                    // are shown to the user.
                    await controller.UIController.LoadAndOpenSolutionAsync(Path, progressWindow.Progress, progressWindow.Token);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    UIHelpers.ShowErrorMessageBox(ex);
                }
            }
        }
    }
}
