/*
 * Performs package install, update and uninstall requests one at a time on a single dedicated
 * background thread. Callers queue a request, and an auto-reset event wakes the thread, which
 * drains the whole queue before waiting again. Results are written back to the package models and
 * the owning view model on the UI thread, and Busy reports whether the queue is being processed. A
 * failed request clears the package's Installing flag, shows an error window, and processing moves
 * on to the next request.
 */
using NuGet;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows.Threading;
using Lanmeno.Beltaro.Common.UI.Helpers;
using Lanmeno.IxnoTo.Process.Windows.PackagesWindow.Models;
using Lanmeno.IxnoTo.Process.Windows.ErrorWindow;

namespace Lanmeno.IxnoTo.Process.Windows.PackagesWindow.Helpers
{
    class BackgroundInstaller : INotifyPropertyChanged
    {
        /// <summary>
        /// One queued request: the package model to change and whether to install, update or remove
        /// it.
        /// </summary>
        private class PackageCommand
        {
            public PackageModel Model { get; set; }
            public PackageAction Action { get; set; }
        }

        private PackagesViewModel viewModel;
        private System.Threading.EventWaitHandle waitHandle;
        private System.Threading.Thread installerThread;
        private ConcurrentQueue<PackageCommand> commands;
        private bool busy;

        public bool Busy
        {
            get
            {
                return busy;
            }
            set
            {
                // The notification is raised only when the value actually changes, so setting Busy
                // to true before each queued command does not raise it repeatedly.
                if (busy != value)
                {
                    busy = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public BackgroundInstaller(PackagesViewModel viewModel)
        {
            this.viewModel = viewModel;
            commands = new ConcurrentQueue<PackageCommand>();
            // Auto-reset means one Set wakes exactly one WaitOne. Several requests queued before
            // the thread wakes are still handled, because the inner loop empties the queue.
            waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
            installerThread = new System.Threading.Thread(DoWork);
            // A background thread does not keep the process alive, so the endless loop in DoWork
            // ends when the application exits.
            installerThread.IsBackground = true;
            installerThread.Start();
        }

        public void PerformAction(PackageModel model, PackageAction action)
        {
            commands.Enqueue(new PackageCommand()
            {
                Model = model,
                Action = action
            });
            // The command is queued before the event is signaled, so the woken thread is
            // guaranteed to find it.
            waitHandle.Set();
        }

        private void DoWork()
        {
            while (true)
            {
                // Blocks until PerformAction signals. The outer loop never exits, so this thread
                // serves the installer for its whole lifetime.
                waitHandle.WaitOne();
                try
                {
                    PackageCommand command;
                    while (commands.TryDequeue(out command))
                    {
                        Dispatcher.CurrentDispatcher.Invoke((Action<BackgroundInstaller>)(v => v.Busy = true), this);
                        if (command.Action == PackageAction.Uninstall)
                        {
                            try
                            {
                                viewModel.Controller.UIController.ComponentManager.Remove(command.Model.Package);
                            }
                            catch (Exception ex)
                            {
                                UIHelpers.ExecuteOnUIThread(() =>
                                {
                                    command.Model.Installing = false;
                                });
                                ErrorWindow.ErrorWindow.Display(ex);
                                // After a failed removal, the model's other flags stay unchanged
                                // and the loop continues with the next queued command.
                                continue;
                            }
                            UIHelpers.ExecuteOnUIThread(() =>
                            {
                                // Local-only packages disappear from the list once removed, while
                                // server packages stay listed as not installed. When the
                                // repository is offline the collection view is refreshed to
                                // reflect the change.
                                if (command.Model.IsLocalPackage)
                                    viewModel.RemoveFromPackages(command.Model);
                                if (!viewModel.RemotePluginRepositoryOnline)
                                    viewModel.Packages.Refresh();
                                command.Model.Installing = false;
                                command.Model.Installed = false;
                                command.Model.RequiresRestart = false;
                                // A restart is needed while any loaded component is not at its
                                // latest version, so the flag is recomputed from the manager after
                                // every change.
                                viewModel.RestartRequired = !viewModel.Controller.UIController.ComponentManager.LatestVersionsLoaded();
                                viewModel.RefreshBulkItems();
                            });
                        }
                        else
                        {
                            InstallOrUpdatePackage(command);
                        }
                    }
                }
                finally
                {
                    // Runs once the queue is empty, or when an exception escapes the inner loop,
                    // so Busy returns to false before the thread waits again.
                    Dispatcher.CurrentDispatcher.Invoke((Action<BackgroundInstaller>)(v => v.Busy = false), this);
                }
            }
        }

        private void InstallOrUpdatePackage(PackageCommand command)
        {
            try
            {
                // UpdateAvailable selects Update over Install; it is cleared only after a
                // successful call.
                if (command.Model.UpdateAvailable)
                    viewModel.Controller.UIController.ComponentManager.Update(command.Model.Package);
                else
                    viewModel.Controller.UIController.ComponentManager.Install(command.Model.Package);
            }
            catch (Exception ex)
            {
                UIHelpers.ExecuteOnUIThread(() =>
                {
                    command.Model.Installing = false;
                });
                ErrorWindow.ErrorWindow.Display(ex);
                return;
            }
            UIHelpers.ExecuteOnUIThread(() =>
            {
                command.Model.Installing = false;
                command.Model.Installed = true;
                command.Model.UpdateAvailable = false;
                // The package needs a restart when the version now installed differs from the one
                // loaded in the running process.
                command.Model.RequiresRestart = !viewModel.Controller.UIController.ComponentManager.LatestVersionLoaded(command.Model.Package);
                viewModel.RestartRequired = !viewModel.Controller.UIController.ComponentManager.LatestVersionsLoaded();
            });
        }
    }
}
